/*
 * Holds a Last-Modified time as a DateTime. Parse reads text up to ParserHelper.CarriageReturn and
 * converts it with DateTime.Parse. ToString writes the time in the "r" (RFC 1123) pattern.
 */
using System;

namespace EvtaFen.Protocols.Streaming.Rtsp
{
    public class LastModified : BaseHeader
    {
        public LastModified()
        {
            HeaderType = HeaderTypes.LAST_MODIFIED;
        }

        public override string ToString()
        {
            return (string.Format("Last-Modified: {0}{1}", this.HttpTime.ToString("r"), ParserHelper.CarriageReturnLineFeed));
        }

        public override bool Parse(string line)
        {
            int position = 0;
            String time = ParserHelper.NextStringByToken(line, ref position, ParserHelper.CarriageReturn);
            try
            {
                this.httpTime = DateTime.Parse(time);
            }
            catch
            {
                this.httpTime = DateTime.Now;
                return false;
            }
            return true;
        }

        private DateTime httpTime;


        public DateTime HttpTime { get { return (this.httpTime); } set { this.httpTime = value; } }
    }
}
