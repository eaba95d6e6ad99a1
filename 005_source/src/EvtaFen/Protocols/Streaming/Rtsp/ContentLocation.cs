/*
 * Content-Location header holding a parsed URL. Parse reads the value up to any carriage return
 * and passes it to URL.Parse, keeping the URL only when that succeeds.
 */
using System;

namespace EvtaFen.Protocols.Streaming.Rtsp
{
    public class ContentLocation:BaseHeader
    {

        URL url;

        public ContentLocation()
        {
            HeaderType = HeaderTypes.CONTENT_LOCATION;
        }

        public override string ToString()
        {
            return String.Format("Content-Location: {0}{1}", this.Url.ToString(), ParserHelper.CarriageReturnLineFeed);
        }

        public override bool Parse(string line)
        {
            int index = 0;
            string sURL = ParserHelper.NextStringByToken(line, ref index, ParserHelper.CarriageReturn);
            url = new URL();
            
            bool bRes = url.Parse(sURL);
            // A failed parse clears Url to null and returns false. ToString calls Url.ToString(),
            // so it expects a successful Parse or an assigned Url first.
            if (bRes)
                return true;
            else
                Url = null;
            return false;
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
