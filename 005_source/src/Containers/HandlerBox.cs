/*
 * Builds a handler box body from a predefined word, the handler type as a four-character code,
 * three zero words and a null-terminated UTF-8 name, then appends any caller content. It passes
 * this new buffer, not content, to FullBox's Write.
 */
using App.Boxes;

namespace Containers
{
    internal sealed class HandlerBox : FullBox
    {
        public uint Predefined;

        public HandlerKind HandlerType;

        public uint[] reserved = new uint[3];

        public string Name = Text.Tables.BoxWriter.GetString(289419389);

        public HandlerBox(byte version) : base(BoxTypes.hdlr, version, 0u)
        {
        }

        public override BoxWriter Write(BoxWriter content)
        {
            var writer = new BoxWriter();

            writer.WriteUInt32(Predefined);

            writer.WriteUInt32(FourCcConverter.ToUInt32(HandlerType));

            writer.WriteRepeatedUInt32(3, 0u);

            writer.WriteNullTerminatedUtf8(Name);

            writer.AppendTo(content);

            return base.Write(writer);
        }
    }
}
