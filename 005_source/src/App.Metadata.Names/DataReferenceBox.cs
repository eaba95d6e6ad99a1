/*
 * Builds a data reference box that holds a list of data entries and serializes it as an entry
 * count followed by each entry's bytes, then hands the body to the FullBox base for its own
 * header.
 */
using App.Boxes;
using Mp4.MediaHeaders;
using Containers;
using Mp4;
using System;
using System.Collections.Generic;
using System.Linq;

namespace App.Metadata.Names
{
    internal sealed class DataReferenceBox : FullBox
    {
        public List<IDataEntryBox> DataEntryBoxes = new List<IDataEntryBox>();

        public DataReferenceBox(byte version)
      : base(BoxTypes.dref, version, 0U)
        {
        }

        public LocationFilter AddEntry(bool selfContained, string location)
        {
            // The new entry takes this box's version and gets flags 1 when selfContained is true,
            // otherwise 0; it is returned so the caller can keep adjusting it.
            LocationFilter TypeSpecificBox = new LocationFilter(this.Version, selfContained ? 1U : 0U);
            TypeSpecificBox.Location = location;
            this.DataEntryBoxes.Add(TypeSpecificBox);
            return TypeSpecificBox;
        }

        public override BoxWriter Write(BoxWriter content)
        {
            BoxWriter addBuffer = new BoxWriter();
            // The count comes from the same list the loop walks, so it matches the number of
            // entries written below.
            addBuffer.WriteUInt32((uint)this.DataEntryBoxes.LongCount<IDataEntryBox>());
            foreach (IDataEntryBox entry in this.DataEntryBoxes)
            {
                BoxWriter entryBuffer = entry.Write(null);
                addBuffer.AppendTo(entryBuffer);
            }
            addBuffer.AppendTo(content);
            return base.Write(addBuffer);
        }
    }
}
