/*
 * Common base for RTSP messages: it splits raw text into header lines and an optional body, turns
 * single header lines into typed header objects, and keeps the headers in three lists that callers
 * read by index or search by type. ParseHeaderStringList fills the raw line list and captures any
 * body after the blank line. ParseHeader turns one line into a typed header and returns it for the
 * caller to store with AddBaseHeader. Only unknown names are stored automatically, as
 * GenericHeader. FindHeader, DeleteHeader and GetCSeq each act on the first typed header of a
 * given HeaderType.
 */
using System;
using System.Collections.Generic;

namespace EvtaFen.Protocols.Streaming.Rtsp
{
    public abstract class BaseMessage
    {
        /// <summary>
        /// Typed headers; only AddBaseHeader adds to this list, ParseHeader does not.
        /// </summary>
        List<BaseHeader> headers = new List<BaseHeader>();
        /// <summary>
        /// Raw lines collected by ParseHeaderStringList, in input order.
        /// </summary>
        private List<string> StringHeaders = new List<string>();
        /// <summary>
        /// Headers whose names GetHeaderByType does not know, added by ParseHeader or
        /// AddGenericHeader.
        /// </summary>
        List<GenericHeader> GenHeaders = new List<GenericHeader>();
        MessageTypes msgtype;
        /// <summary>
        /// Set once a blank line followed by enough trailing text is seen, or by a caller through
        /// hasContent.
        /// </summary>
        private bool contentAvailable = false;
        private string content;

        public MessageTypes MessageType
        {
            get {
                return msgtype;
            }
            set {
                msgtype = value;
            }
        }

        public BaseMessage()
        {
        }

        public abstract bool Parse(string stringToparse);

        public virtual void ParseHeaderStringList(string stringToParse)
        {
            int index = 0;
            string sLine;

            // Relies on NextStringByToken moving index past each line feed. A blank line in CRLF
            // text comes back as just a carriage return, which is how the end of the headers is
            // detected.
            while (index < stringToParse.Length)
            {
                sLine = ParserHelper.NextStringByToken(stringToParse, ref index, ParserHelper.LineFeed);
                if (sLine[0] == ParserHelper.CarriageReturnChar)
                {
                    // The body is taken only if more than two characters remain after the blank
                    // line. For example, index 40 and length 50 give 42 < 50, so the last 10
                    // characters become Content and the method returns. Otherwise the blank line
                    // is stored as a header string and scanning goes on.
                    if (index + 2 < stringToParse.Length)
                    {
                        this.contentAvailable = true;
                        this.Content = stringToParse.Substring(index);
                        return;
                    }
                }
                StringHeaders.Add(sLine);
            }
        }

        public virtual int StringHeaderCount
        {
            get {
                return StringHeaders.Count;
            }
        }
        public virtual string get_StringHeaders(int index)
        {
            return StringHeaders[index];
        }
        public virtual int HeaderCount
        {
            get {
                return headers.Count;
            }
        }
        public virtual BaseHeader get_Headers(int index)
        {
            return this.headers[index];
        }
        public virtual int GenericHeaderCount
        {
            get {
                return GenHeaders.Count;
            }
        }
        public virtual GenericHeader get_GenericHeaders(int index)
        {
            return GenHeaders[index];
        }

        public virtual BaseHeader ParseHeader(string stringToParse)
        {

            // A line that strips to null or to nothing gives null rather than a header.
            string line = ParserHelper.stripStringFromTerminationCharacters(stringToParse);
            if (line == null)
                return null;
            if (line.Length == 0)
                return null;
            int sep = 0;
            // sep is left where the name ends, and the value is taken from just past it. So "CSeq:
            // 3" gives the name "CSeq" and, after Trim, the value "3".
            string hName = ParserHelper.NextStringByToken(line, ref sep, ":");
            if (hName.Length == 0)
            {
                return null;
            }
            // The name is upper-cased first, so the lookup ignores case.
            Type tHeader = GetHeaderByType(hName.ToUpper());
            if (tHeader == null)
            {
                // An unknown header is parsed from the whole original line and stored here. The
                // method still returns null, just as it does for a failed typed parse.
                GenericHeader gh = new GenericHeader();
                gh.Parse(stringToParse);
                this.GenHeaders.Add(gh);
                return null;
            }
            else
            {
                // Each mapped type needs a public parameterless constructor for
                // Activator.CreateInstance. The new header is returned to the caller, not added to
                // headers.
                BaseHeader bh = (BaseHeader)Activator.CreateInstance(tHeader);
                string hContent = line.Substring(sep + 1);
                bool bRes = bh.Parse(hContent.Trim());
                if (bRes == true)
                    return bh;
                else
                    return null;
            }
        }

        public virtual BaseHeader FindHeader(HeaderTypes hType)
        {

            // Returns the first typed header of that type, or null if there is none.
            foreach (BaseHeader bh in headers)
            {
                if (bh.HeaderType == hType)
                {
                    return bh;
                }
            }
            return null;
        }

        public virtual bool DeleteHeader(HeaderTypes htype)
        {

            // Only the first match is removed. Returning right after Remove keeps the foreach from
            // going on over the changed list.
            foreach (BaseHeader bh in headers)
            {
                if (bh.HeaderType == htype)
                {
                    headers.Remove(bh);
                    return true;
                }
            }
            return false;
        }
        public virtual bool AddBaseHeader(BaseHeader bh)
        {
            if (bh != null)
            {
                headers.Add(bh);
                return true;
            }
            else
                return false;
        }

        public virtual void AddGenericHeader(GenericHeader gh)
        {
            this.GenHeaders.Add(gh);
        }
        public virtual bool DeleteGenericHeader(GenericHeader gh)
        {

            // Compares entries with ==, removes the first equal one and returns true. Returns
            // false if gh is not in the list.
            foreach (GenericHeader bh in GenHeaders)
            {
                if (bh == gh)
                {
                    GenHeaders.Remove(gh);
                    return true;
                }
            }

            return false;
        }
        public virtual CSeq GetCSeq()
        {

            // Same first-match search as FindHeader, with the result cast to CSeq.
            foreach (BaseHeader bh in headers)
            {
                if (bh.HeaderType == HeaderTypes.CSEQ)
                {
                    return (CSeq)bh;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns an empty string unless a derived class overrides it.
        /// </summary>
        public override string ToString()
        {
            return "";
        }

        /// <summary>
        /// A caller can set this flag, but the body text itself is only reachable through the
        /// protected Content.
        /// </summary>
        public virtual bool hasContent { get { return contentAvailable; } set { this.contentAvailable = value; } }
        protected virtual string Content { get { return content; } set { this.content = value; } }
        /// <summary>
        /// Expects the upper-case name that ParseHeader passes in. Any name not listed gives null,
        /// which sends the line to the generic list.
        /// </summary>
        protected virtual Type GetHeaderByType(string name)
        {
            if (name == "CSEQ")
                return typeof(CSeq);
            else if (name == "SESSION")
                return typeof(Session);
            else if (name == "TRANSPORT")
                return typeof(Transport);
            else if (name == "PUBLIC")
                return typeof(PublicHeader);
            else if (name == "RTP-INFO")
                return typeof(RTPInfo);
            else if (name == "CONTENT-TYPE")
                return typeof(ContentType);
            else if (name == "CONTENT-BASE")
                return typeof(ContentBase);
            else if (name == "CONTENT-LOCATION")
                return typeof(ContentLocation);
            else if (name == "ACCEPT")
                return typeof(Accept);
            else if (name == "ALLOW")
                return typeof(Allow);
            else if (name == "USER-AGENT")
                return typeof(UserAgent);
            else if (name == "SERVER")
                return typeof(Server);
            else if (name == "DATE")
                return typeof(Date);
            else if (name == "LAST-MODIFIED")
                return typeof(LastModified);
            else if (name == "CACHE-CONTROL")
                return typeof(CacheControl);
            else if (name == "RANGE")
                return typeof(Range);
            else if (name == "SPEED")
                return typeof(Speed);
            else if (name == "SCALE")
                return typeof(Scale);
            else if (name == "TIMESTAMP")
                return typeof(Timestamp);
            else if (name == "EVENT-TYPE")
                return typeof(EventType);
            else if (name == "EOS-REASON")
                return typeof(EosReason);
            else if (name == "CONTENT-LENGTH")
                return typeof(ContentLength);
            else if (name == "WWW-AUTHENTICATE")
                return typeof(WwwAuth);
            else if (name == "AUTHORIZATION")
                return typeof(Authorization);
            else if (name == "EXPIRES")
                return typeof(Expires);
            else if (name == "IF-MODIFIED-SINCE")
                return typeof(IfModifiedSince);
            else if (name == "REQUIRE")
                return typeof(Require);
            else if (name == "LOCATION")
                return typeof(Location);
            return null;
        }
    }
}
