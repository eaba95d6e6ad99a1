/*
 * Plain data holder for what is known about one media track. All fields are public, with the audio
 * and video fields side by side.
 */
using EvtaFen.Protocols.Streaming.Sdp;

using EvtaFen.Protocols.Streaming.Rtp;
using EvtaFen.Video.H264;


namespace EvtaFen.Protocols.Streaming.Rtsp.Extensions
{
    public class MediaCapability
    {
        public int PayloadType;
        public string TrackId;
        public Codec Codec;

        //audio
        public string DecoderConfig;

        //video
        public SDPAttribute fmtp;
        public int Width;
        public int Height;
        public H264ParameterSet h264ParameterSet;
        public H264Metrics h264Metrics;

        public int Channels;
        public int Frequency;

        public double ClockResolution;
        public RTPInfo InfoHeader;
        /// <summary>
        /// The constructor sets nothing, so unassigned ints stay 0 and references stay null.
        /// </summary>
        public MediaCapability() { }

    }
}
