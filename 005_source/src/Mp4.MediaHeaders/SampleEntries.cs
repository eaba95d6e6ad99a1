/*
 * Binds four-character box types to the shared visual and audio sample entry bases and defines the
 * 'damr' AMR decoder configuration box. The entry classes shown have only constructors that pass
 * their BoxTypes code upward, so their layout comes entirely from the bases. AmrDecoderConfigBox
 * builds its own body and then lets the base Write wrap it.
 */
using App.Boxes;
using App.Sampling.SampleSizes;
using Containers;
using Mp4.Boxes;

namespace Mp4.MediaHeaders
{
    internal sealed class H263VisualEntry : VisualSampleEntry
    {
        public H263VisualEntry()
            : base(BoxTypes.s263)
        {
        }
    }

    internal sealed class Mpeg4VisualEntry : VisualSampleEntry
    {
        public Mpeg4VisualEntry()
            : base(BoxTypes.mp4v)
        {
        }
    }
}

namespace Codec.Dsp
{
    /// <summary>
    /// 'samr' (AMR), or 'sawb' (AMR-WB) when its Type is set so.
    /// </summary>
    internal sealed class AmrSampleEntry : AudioSampleEntry
    {
        public AmrSampleEntry()
            : base(BoxTypes.samr)
        {
        }
    }

    internal sealed class SawpSampleEntry : AudioSampleEntry
    {
        public SawpSampleEntry()
            : base(BoxTypes.sawp)
        {
        }
    }
}

namespace Mp4.Types
{
    internal sealed class Mp3AudioEntry : AudioSampleEntry
    {
        public Mp3AudioEntry()
            : base(BoxTypes.mp3)
        {
        }
    }
}

namespace App.Sampling.SyncSamples
{
    /// <summary>
    /// 'damr' (3GPP TS 26.244): vendor, decoder version, mode set, mode change period, frames per sample.
    /// </summary>
    internal sealed class AmrDecoderConfigBox : Box
    {
        /// <summary>
        /// The default vendor comes from the text table by numeric id, and Write emits it with a
        /// width of 4.
        /// </summary>
        public string Vendor = App.Metadata.Names.TextDecoder.DecodeText(289419360);
        public byte DecoderVersion;
        public ushort ModeSet;
        public byte ModeChangePeriod;
        public byte FramesPerSample = 1;

        public AmrDecoderConfigBox()
            : base(BoxTypes.damr)
        {
        }

        /// <summary>
        /// The body is 9 bytes, 4 + 1 + 2 + 1 + 1; reordering these writes would shift every field
        /// a reader sees.
        /// </summary>
        public override BoxWriter Write(BoxWriter content)
        {
            BoxWriter writer = new BoxWriter();
            writer.WriteAscii(Vendor, 4);
            writer.WriteByte(DecoderVersion);
            writer.WriteUInt16(ModeSet);
            writer.WriteByte(ModeChangePeriod);
            writer.WriteByte(FramesPerSample);
            writer.AppendTo(content);
            return base.Write(writer);
        }
    }
}
