/*
 * Writes raw decoder-specific bytes as a descriptor by staging them in a fresh writer, combining
 * that writer with the caller's payload, and handing it to the base writer.
 */
using Containers;

using App.Boxes;

using Mp4.Types;


namespace App.Compression.Motion
{
    internal sealed class BufferedMessageFilter : Descriptor
    {
        public byte[] Buffer;

        public BufferedMessageFilter()
            : base(DescriptorTags.DecoderSpecificInfo)
        {
        }

        public override BoxWriter WriteDescriptor(BoxWriter payload)
        {
            BoxWriter writer = new BoxWriter();

            // A null Buffer adds no bytes, but the descriptor is still written.
            if (this.Buffer != null)
                writer.WriteBytes(this.Buffer);

            writer.AppendTo(payload);

            return base.WriteDescriptor(writer);
        }
    }
}
