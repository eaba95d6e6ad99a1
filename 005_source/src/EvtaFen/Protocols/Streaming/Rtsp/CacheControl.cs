/*
 * Cache-Control header kept as plain text. Parse stores the value up to any carriage return and
 * always succeeds. ToString writes it back with the header name and CRLF.
 */
using System;

namespace EvtaFen.Protocols.Streaming.Rtsp
{
    public class CacheControl : BaseHeader
    {
        string content;

        public CacheControl()
        {
            this.HeaderType = HeaderTypes.CACHE_CONTROL;
        }

        public override string ToString()
        {
            // A null content is printed as an empty value.
            return String.Format("Cache-Control: {0}{1}", content, ParserHelper.CarriageReturnLineFeed);
        }

        public override bool Parse(string line)
        {
            int index = 0;
            content = ParserHelper.NextStringByToken(line, ref index, ParserHelper.CarriageReturn);
            return true;
        }

        public string Content
        {
            get {
                return content;
            }
            set {
                content = value;
            }
        }
    }
}
