/*
 * Writes a version byte and a 24-bit flags value ahead of the supplied content, then passes the
 * combined writer to the base Box.Write, so the content follows these four header bytes.
 */
using Containers;
using System;

namespace App.Boxes
{
    internal class FullBox : Box
    {
        public byte Version;
        public uint Flags;

        public FullBox(BoxTypes type, byte version, uint flags)
            : base(type)
        {
            Version = version;
            Flags = flags;
        }

        public override BoxWriter Write(BoxWriter content)
        {
            BoxWriter writer = new BoxWriter();
            writer.WriteByte(Version);
            writer.WriteUInt24(Flags);
            writer.AppendTo(content);
            return base.Write(writer);
        }
    }
}
