/*
 * Date header holding a DateTime. Parse uses DateTime.Parse with the current culture. If that
 * fails, it stores the current local time but returns false, so the caller must check the result.
 */
using System;

namespace EvtaFen.Protocols.Streaming.Rtsp
{
    public class Date:BaseHeader
    {

        DateTime date;

        public Date()
        {
  
            HeaderType = HeaderTypes.DATE;
        }

        public override string ToString()
        {
            // "r" is the RFC1123 pattern. It formats the stored value as it is and does not
            // convert it to UTC.
            return String.Format("Date: {0}{1}", this.HttpTime.ToString("r"), ParserHelper.CarriageReturnLineFeed);
        }

        public override bool Parse(string line)
        {
            int index = 0;
            string value = ParserHelper.NextStringByToken(line, ref index, ParserHelper.CarriageReturn);
            try
            {
                this.date = DateTime.Parse(value);
            }
            catch
            {
                this.date= DateTime.Now;
                return false;
            }
            return true;


        }

        public DateTime HttpTime
        {
            get {
                return date;
            }
            set {
                this.date = value;
            }
        }
    }
}
