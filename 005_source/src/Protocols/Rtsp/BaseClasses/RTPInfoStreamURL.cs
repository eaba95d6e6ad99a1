using System;
namespace EvtaFen.Protocols.Streaming.Rtsp
{
    /// <summary>
    /// RTPInfoStreamURL
    /// 
    /// A rtpInfoStreamURL contains information about a URL and its associated RTP stream.
    /// The url parameter MUST be present and is equal to the RTSP URL of the media stream that is
    /// described by this section. The seq parameter corresponds to the RTP sequence number of the first
    /// packet of the stream. The rtptime parameter specifies the RTP timestamp corresponding to the
    /// start time in the range parameter of the response.
    /// 
    /// </summary>
    public class RTPInfoStreamURL
    {
        private URL url;
        private int sequence;
        private long rtpTime;

        public RTPInfoStreamURL()
        {

        }

        public virtual bool Parse(string line)
        {
            /*
                RTP-Info     =    [ "RTP-Info" ":" 1\#rtp-info-spec ]
                rtp-info-spec  =  rtsp-url ";seq=" seq-number ";rtptime=" timestamp
                rtsp-url       =  stream-url [ "/" control-attribute ]
                seq-number     =  16-bit-number
                timestamp      =  32-bit-number
              */

            string urlStr = ParserHelper.FindKeyValue(line, "url");
            string seqStr = ParserHelper.FindKeyValue(line, "seq");
            string rtTimeStr = ParserHelper.FindKeyValue(line, "rtptime");

            if (string.IsNullOrEmpty(urlStr))
            {
                return false;
            }
            Url = new URL(urlStr);

            if (string.IsNullOrEmpty(seqStr))
            {
                return false;
            }
            Sequence = Int32.Parse(seqStr);

            if (string.IsNullOrEmpty(rtTimeStr))
            {
                return false;
            }
            RtpTime = Int64.Parse(rtTimeStr);

            return true;
        }

        public override string ToString()
        {

            return String.Format("url={0};seq={1};rtptime={2}", Url.ToString(), Sequence, RtpTime);
        }

        public URL Url
        {
            get
            {
                return url;
            }
            set
            {
                url = value;
            }
        }

        public int Sequence
        {
            get
            {
                return sequence;
            }
            set
            {
                sequence = value;
            }
        }

        public long RtpTime
        {
            get
            {
                return rtpTime;
            }
            set
            {
                rtpTime = value;
            }
        }
    }
}
