using Containers;

using App.Boxes;

using App.Common;


namespace App.Compression.Motion
{
    internal sealed class BufferedMessageFilter : Descriptor
    {
        public byte[] Buffer;

        public BufferedMessageFilter()
            : base(DescriptorTag.DecoderSpecificInfo)
        {
        }

        public override BoxWriter Process(BoxWriter payload)
        {
            BoxWriter writer = new BoxWriter();

            if (this.Buffer != null)
                writer.WriteBytes(this.Buffer);

            writer.AppendTo(payload);

            return base.Process(writer);
        }
    }
}
