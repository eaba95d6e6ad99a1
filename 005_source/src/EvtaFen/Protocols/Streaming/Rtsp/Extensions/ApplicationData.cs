/*
 * Holds only a delegate type for handing on raw RTP packets together with their session and
 * substream.
 */
using EvtaFen.Protocols.Streaming.Rtp;

namespace EvtaFen.Protocols.Streaming.Rtsp.Extensions
{
    public class ApplicationData	{
        public delegate void RawApplicationDataReceivedCallback( RtspSession Sender,SubStream sub,RTPPacket packet);

    }

}
