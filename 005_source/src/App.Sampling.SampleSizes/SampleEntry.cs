/*
 * Base for sample entries that writes six zero bytes and the data reference index ahead of
 * whatever content a subclass passes in, then hands the result to Box.
 */
using Mp4.MediaHeaders;
using App.Boxes;
using Containers;
using Mp4;

namespace App.Sampling.SampleSizes
{
    internal abstract class SampleEntry : Box
    {
        public byte[] reserved = new byte[6];
        public ushort DataReferenceIndex = 1;

        public SampleEntry(BoxTypes type)
      : base(type)
        {
        }

        public override BoxWriter Write(BoxWriter content)
        {
            BoxWriter writer = new BoxWriter();
            writer.WriteRepeatedByte(6, 0);
            // Defaults to 1, the first entry of the data reference box.
            writer.WriteUInt16(this.DataReferenceIndex);
            writer.AppendTo(content);
            return base.Write(writer);
        }
    }
}
