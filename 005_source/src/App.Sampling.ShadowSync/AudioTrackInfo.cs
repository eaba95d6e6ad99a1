/*
 * Groups a track's frame package, decoder-specific bytes, sample frequency and channel
 * configuration as plain fields.
 */
using EvtaFen.IO.Containers;

namespace App.Sampling.ShadowSync
{
    internal sealed class AudioTrackInfo
    {
        public MediaPackage frameData;
        public byte[] DecSpec;
        public int SampleFrequency;
        public int ChannelConfig;
    }
}
