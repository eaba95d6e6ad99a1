/*
 * Writes the sample description box as a version 0, flags 0 full box whose body starts with the
 * number of child entries, followed by the caller's content.
 */
using App.Boxes;
using Containers;
using Mp4;
using System;

namespace Codec.Dsp
{
    internal sealed class SampleDescriptionBox : FullBox
    {
        public SampleDescriptionBox()
      : base(BoxTypes.stsd, 0, 0U)
        {
        }

        public override BoxWriter Write(BoxWriter content)
        {
            BoxWriter writer = new BoxWriter();
            writer.WriteUInt32((uint)this.Children.Count);
            writer.AppendTo(content);
            return base.Write(writer);
        }
    }
}
