using System;

namespace EvtaFen.Protocols.Streaming.Rtsp
{
    /// <summary>
    /// URL
    /// 
    /// An rtsp URL as it stands in a request line or a header (Content-Base, Content-Location, Location,
    /// RTP-Info), or "*" for a request that applies to the server as a whole (OPTIONS * RTSP/1.0).
    /// </summary>
    public class URL
    {
        private string url;

        public URL()
        {
        }

        public URL(string url)
        {
            Parse(url);
        }

        public virtual bool Parse(string line)
        {
            url = line == null ? null : line.Trim();

            if (url == "*")
                return true;

            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri);
        }

        public override string ToString()
        {
            return url;
        }
    }
}
