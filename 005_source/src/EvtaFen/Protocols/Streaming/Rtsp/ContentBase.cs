/*
 * Content-Base header holding a parsed URL. Parse reads the value up to any carriage return and
 * hands it to URL.Parse. On failure it clears Url and returns false.
 */
using System;

namespace EvtaFen.Protocols.Streaming.Rtsp
{
    public class ContentBase:BaseHeader
    {

        URL url;

        public ContentBase()
      {
  
            HeaderType = HeaderTypes.CONTENT_BASE;
        }

        public override string ToString()
        {
            // Expects Url to be set, as it is after a successful Parse.
            return String.Format("Content-Base: {0}{1}", this.Url.ToString(), ParserHelper.CarriageReturnLineFeed);
        }

        public override bool Parse(string line)
        {
            int index = 0;
            string sURL = ParserHelper.NextStringByToken(line, ref index, ParserHelper.CarriageReturn);
            this.url = new URL();
            bool bRes = url.Parse(sURL);

            if (!bRes)
                Url = null;

            return bRes;

        }

        public URL Url
        {
            get {
                return this.url;
            }
            set {
                this.url = value;
            }
        }
    }
}
