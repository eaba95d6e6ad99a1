/*
 * Parses and writes an RTSP request line. Parse strips line terminators and reads method, URI and
 * version as three whitespace-delimited tokens. It rejects the line when method or version is
 * empty or the cursor stops short of the end; otherwise it returns the result of URL.Parse.
 * ToString joins the three fields again with spaces.
 */
namespace EvtaFen.Protocols.Streaming.Rtsp
{
    /// <summary>
    /// RequestHeader
    /// 
    ///	  Request-Line   =  Method SP Request-URI SP RTSP-Version CRLF
    /// </summary>
    public class RequestHeader : BaseHeader
    {
        private URL requestURL;
        private string version;
        private string methodName;

        public RequestHeader()
        {
            HeaderType = HeaderTypes.REQUESTLINE;
        }

        public override string ToString()
        {
            // A null RequestURL formats as an empty field.
            return string.Format("{0} {1} {2}{3}", MethodName, RequestURL, Version, ParserHelper.CarriageReturnLineFeed);
        }

        public override bool Parse(string line)
        {
            int pos = 0;
            string stripped = ParserHelper.stripStringFromTerminationCharacters(line);

            methodName = ParserHelper.NextStringByToken(stripped, ref pos, Constants.Whitespace);
            string url = ParserHelper.NextStringByToken(stripped, ref pos, Constants.Whitespace);
            version = ParserHelper.NextStringByToken(stripped, ref pos, Constants.Whitespace);

            // methodName and version are already overwritten at this point, so a rejected line
            // still changes them; requestURL changes only after this check passes.
            if (string.IsNullOrEmpty(methodName) || string.IsNullOrEmpty(version) || pos < stripped.Length)
            {
                return false;
            }

            requestURL = new URL();
            // An empty or relative URI fails in URL.Parse, while "*" is accepted.
            return requestURL.Parse(url);
        }

        public URL RequestURL
        {
            get
            {
                return requestURL;
            }
            set
            {
                requestURL = value;
            }
        }

        public string Version
        {
            get
            {
                return version;
            }
            set
            {
                version = value;
            }
        }

        public string MethodName
        {
            get
            {
                return methodName;
            }
            set
            {
                methodName = value;
            }
        }
    }
}
