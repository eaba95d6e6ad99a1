/*
 * EOS-Reason header kept as free text. Parse stores the value up to any carriage return and always
 * succeeds. ToString writes it back with the header name and CRLF.
 */
using System;

namespace EvtaFen.Protocols.Streaming.Rtsp
{
    public class EosReason:BaseHeader
    {
        string content;

        public EosReason()
        {
            HeaderType = HeaderTypes.EOS_REASON;
        }

        public override string ToString()
        {
            // A null content is printed as an empty value.
            return String.Format("EOS-Reason: {0}{1}", this.content, ParserHelper.CarriageReturnLineFeed);
        }

        public override bool Parse(string line)
        {
            int index = 0;
            this.content = ParserHelper.NextStringByToken(line, ref index, ParserHelper.CarriageReturn);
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
