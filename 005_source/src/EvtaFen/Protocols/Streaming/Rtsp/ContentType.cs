/*
 * Content-Type header kept as raw text. Parse stores the value up to any carriage return without
 * checking it and always returns true. ToString writes the name, the value and CRLF.
 */
using System;

namespace EvtaFen.Protocols.Streaming.Rtsp
{
    public class ContentType:BaseHeader
    {

        string content;

        public ContentType()
        {

            HeaderType = HeaderTypes.CONTENT_TYPE;
        }

        public override string ToString()
        {
            // A null content is printed as an empty value.
            return String.Format("Content-Type: {0}{1}", content, ParserHelper.CarriageReturnLineFeed);
        }

        public override bool Parse(string line)
        {
            int index = 0;
            string value = ParserHelper.NextStringByToken(line, ref index, ParserHelper.CarriageReturn);
            this.content = value;
            return true;

        }

        public string Content
        {
            get {
                return content;
            }
            set {
                this.content = value;
            }
        }
    }
}
