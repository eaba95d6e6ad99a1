/*
 * Reads and writes the RTSP Location header as a parsed URL.
 */
using System;

namespace EvtaFen.Protocols.Streaming.Rtsp
{
    public class Location : BaseHeader
    {
        public Location()
        {
            HeaderType = HeaderTypes.LOCATION;
        }
        public override string ToString()
        {
            // A null Url is written as an empty value.
            return (string.Format("Location: {0}{1}", this.Url == null ? string.Empty : this.Url.ToString(), ParserHelper.CarriageReturnLineFeed));
        }

        /// <summary>
        /// The text up to the carriage return is parsed as a URL. If parsing fails, Url is set to
        /// null and the method returns false.
        /// </summary>
        public override bool Parse(string line)
        {
            int position = 0;
            String paramUrl = ParserHelper.NextStringByToken(line, ref position, ParserHelper.CarriageReturn);
            this.url = new URL();
            if (url.Parse(paramUrl) == false)
            {
                this.Url = null;
                return (false);
            }
            return (true);
        }

        private URL url;
        public URL Url { get { return (this.url); } set { this.url = value; } }
    }
}
