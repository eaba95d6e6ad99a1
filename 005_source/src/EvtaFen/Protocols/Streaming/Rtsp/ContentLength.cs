/*
 * Content-Length header holding the body size as an int. Parse reads the value up to any carriage
 * return and never reports failure.
 */
using System;

namespace EvtaFen.Protocols.Streaming.Rtsp
{
    public class ContentLength:BaseHeader
    {
        int length;

        public ContentLength()
        {
            HeaderType = HeaderTypes.CONTENT_LENGTH;
        }

        public override string ToString()
        {
            return String.Format("Content-Length: {0}{1}", this.Length, ParserHelper.CarriageReturnLineFeed);
        }

        public override bool Parse(string line)
        {
            
            int index = 0;
            string value = ParserHelper.NextStringByToken(line, ref index, ParserHelper.CarriageReturn);
            // "42" gives 42, while "abc" or an empty value leaves 0, and Parse still returns true
            // in every case.
            bool bRes = int.TryParse(value, out this.length);

            if (!bRes)
                this.length = 0;

            return true;
        }

        public int Length
        {
            get {
                return this.length;
            }
            set {
                this.length = value;
            }
        }
    }
}
