/*
 * Models the Session header. Parse strips termination characters, takes the text before the first
 * ';' as SessionID, and then looks up a "timeout" key after that point. ToString writes the
 * timeout parameter only when it is non-zero.
 */
using System;

namespace EvtaFen.Protocols.Streaming.Rtsp
{
    public class Session : BaseHeader
    {
        public Session()
        {
            HeaderType = HeaderTypes.SESSION;
        }
        private string _SessionID;
        
        public string SessionID
        {
            get { return _SessionID; }
            set { _SessionID = value; }
        }

        public override string ToString()
        {
            if (_timeout != 0)
                return string.Format("Session: {0};timeout={1}{2}", SessionID, _timeout, ParserHelper.CarriageReturnLineFeed);

            return string.Format("Session: {0}", SessionID + ParserHelper.CarriageReturnLineFeed);
        }

        /// <summary>
        /// Gives -1 for a null, empty or non-integer ID: "12345678" gives 12345678, and "abc" gives
        /// -1. The setter stores the decimal text of the value.
        /// </summary>
        public int SessionID_Int { get { int id; return SessionID == null ? -1 :SessionID == "" ? -1 : int.TryParse(SessionID, out id) ? id : -1; } set { SessionID = value.ToString(); } }

        int _timeout;

        public int TimeoutSeconds
        {
            get { return _timeout; }
            set {  _timeout = value; }
        }

        public override bool Parse(string line)
        {
            String modifiedString = ParserHelper.stripStringFromTerminationCharacters(line);

            int start = 0;

            //Get the Header Field from the Header String sent
            SessionID = ParserHelper.NextStringByToken(modifiedString, ref start, ";");
            string val = ParserHelper.FindKeyValue(modifiedString, ref start, "timeout");

            // On failure int.TryParse has already set _timeout to 0. A missing timeout therefore
            // gives 0, and ToString then leaves out ";timeout=".
            if (!int.TryParse(val, out _timeout))
            {
                TimeoutSeconds = 0; 
            }
            return true;
        }
    }
}
