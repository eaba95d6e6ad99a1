/*
 * Writes the bodies of 'tkhd' and 'vmhd' and maps a handler kind to its four-character code.
 * TrackHeaderBox picks 64-bit or 32-bit time and duration fields by Version. It then writes the
 * reserved words, volume, a unity matrix and the size into a fresh writer, which the base Write
 * wraps.
 */
using System;
using App.Boxes;
using Containers;

namespace Mp4.MediaHeaders
{
    /// <summary>
    /// 'tkhd'. The duration is written in a movie time scale of 1000 units a second.
    /// </summary>
    internal sealed class TrackHeaderBox : FullBox
    {
        public DateTime CreationTime = DateTime.Now;
        public DateTime ModificationTime = DateTime.Now;
        public uint TrackID;
        public TimeSpan Duration = TimeSpan.FromSeconds(0);
        /// <summary>
        /// 0x0100 is 1.0 in 8.8 fixed point, which is full volume.
        /// </summary>
        public short Volume = 0x0100;
        public int Width;
        public int Height;

        public TrackHeaderBox(byte version, uint flags)
            : base(BoxTypes.tkhd, version, flags)
        {
        }

        public override BoxWriter Write(BoxWriter content)
        {
            BoxWriter writer = new BoxWriter();
            if (Version == 1)
            {
                writer.WriteUInt64(Codec.Dsp.FourCcUtil.ToMacSeconds(CreationTime));
                writer.WriteUInt64(Codec.Dsp.FourCcUtil.ToMacSeconds(ModificationTime));
                writer.WriteUInt32(TrackID);
                writer.WriteUInt32(0);
                // Version 1 keeps all 64 bits, and a duration of 2.5 s is written as 2500.
                writer.WriteUInt64(Codec.Dsp.FourCcUtil.ToTimeUnits(Duration, 1000));
            }
            else
            {
                // Version 0 casts to uint, so the upper 32 bits of each value are dropped.
                writer.WriteUInt32((uint)Codec.Dsp.FourCcUtil.ToMacSeconds(CreationTime));
                writer.WriteUInt32((uint)Codec.Dsp.FourCcUtil.ToMacSeconds(ModificationTime));
                writer.WriteUInt32(TrackID);
                writer.WriteUInt32(0);
                writer.WriteUInt32((uint)Codec.Dsp.FourCcUtil.ToTimeUnits(Duration, 1000));
            }
            // Two reserved 32-bit zeros.
            writer.WriteRepeatedUInt32(2, 0);
            writer.WriteUInt16(0); // layer
            writer.WriteUInt16(0); // alternate group
            writer.WriteInt16(Volume);
            writer.WriteUInt16(0);
            // This is the unity matrix: 0x00010000 is 1.0 in 16.16, and the last entry 0x40000000
            // is 1.0 in 2.30 fixed point.
            writer.WriteUInt32Array(new uint[] { 0x00010000, 0, 0, 0, 0x00010000, 0, 0, 0, 0x40000000 });
            // Sizes are 16.16 fixed point, so a width of 176 becomes 0x00B00000.
            writer.WriteUInt32((uint)Width << 16);
            writer.WriteUInt32((uint)Height << 16);
            writer.AppendTo(content);
            return base.Write(writer);
        }
    }
}

namespace Containers
{
    /// <summary>
    /// 'vmhd': graphics mode copy, opcolor 0.
    /// </summary>
    internal sealed class VideoMediaHeaderBox : App.Boxes.FullBox
    {
        public VideoMediaHeaderBox(byte version, uint flags)
            : base(BoxTypes.vmhd, version, flags)
        {
        }

        public override BoxWriter Write(BoxWriter content)
        {
            BoxWriter writer = new BoxWriter();
            // Writes graphicsmode and then three opcolor components, 16 bits each, 8 bytes in all.
            writer.WriteRepeatedUInt16(4, 0);
            writer.AppendTo(content);
            return base.Write(writer);
        }
    }

    internal static class FourCcConverter
    {
        /// <summary>
        /// The hdlr handler_type code: 'vide' or 'soun'.
        /// </summary>
        public static uint ToUInt32(HandlerKind kind)
        {
            // Every kind other than Video yields the sound code.
            return kind == HandlerKind.Video ? 0x76696465u : 0x736F756Eu;
        }
    }
}
