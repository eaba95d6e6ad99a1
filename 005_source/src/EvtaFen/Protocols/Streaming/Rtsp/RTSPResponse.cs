/*
 * Represents an RTSP response. Parse splits the text into header strings through BaseMessage,
 * reads the first string as the status line, converts the rest into header objects, and parses a
 * body as SDP only when a Content-Type header is present. ToString writes the status line, then
 * the typed headers, then the generic headers, then a blank line and any body. The Sdp setter
 * keeps the Content-Length and Content-Type headers in step with the body.
 */
using System.Net;
using System.Windows;
using System.Text;
using EvtaFen.Protocols.Streaming.Sdp;

namespace EvtaFen.Protocols.Streaming.Rtsp
{
    /// <summary>
    /// This class represents a general RFC2326Response.
    /// </summary>
    public class RTSPResponse : BaseMessage
    {
        #region Member Variables

        /// <summary>
        /// Contains the ResponseLine of the RFC2326Response.
        /// </summary>
        private ResponseHeader _responseLine;

        private IMessageAppendix _sdp;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of the RFC2326Response class.
        /// </summary>
        public RTSPResponse()
        {
            MessageType = MessageTypes.RESPONSE;
        }

        #endregion

        #region Methods

        public override bool Parse(string stringToparse)
        {
            ParseHeaderStringList(stringToparse);

            switch (StringHeaderCount)
            {
                case 0:
                    {
                        // Empty input fails before any state is changed.
                        return false;
                    }
            } 
            BaseHeader bh;

            string str = get_StringHeaders(0);
            ResponseHeader rh = new ResponseHeader();

            // If the status line is invalid, ResponseLine keeps its previous value.
            if (!rh.Parse(str)) return false;
            
            ResponseLine = rh;
            /* Parse each header line of the response.*/
            for (int i = 1; i < StringHeaderCount; i++)
            {
                string current = get_StringHeaders(i);
                bh = ParseHeader(current);

                // Lines that ParseHeader cannot map are dropped without failing the parse.
                if (bh != null)
                {
                    AddBaseHeader(bh);
                }
            }

            if (hasContent)
            {
                // A body without a Content-Type header is left unparsed, and Parse still returns
                // true.
                ContentType content = this.FindHeader(HeaderTypes.CONTENT_TYPE) as ContentType;

                if (content != null)
                {
                    StaticConfiguration.ContentTypeExists(content.Content);

                    // The assignment goes through the Sdp setter. Because Content-Length was
                    // normally parsed already, the setter adds no duplicate headers.
                    Sdp = new SDPMessage();

                    return Sdp.Parse(Content);
                }
            }
            return true;
        }

        /// <summary>
        /// Produces a long string message of all data received by the RFC2326Response.
        /// </summary>
        /// <returns>The string to be sent.</returns>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder("");

            builder.AppendFormat("{0}", ResponseLine.ToString());

            int count = HeaderCount;
            for (int i = 0; i < count; i++)
            {
                var x = get_Headers(i);
                builder.AppendFormat("{0}", x.ToString());
            }

            count = GenericHeaderCount;
            int x2 = 0;

            for (int i = 0; i < count; i++)
            {
                builder.AppendFormat("{0}", get_GenericHeaders(x2));
                x2++;
            }

            // The CRLF ends the header block, so it comes before the body in both branches.
            if (hasContent && this.Sdp != null)
                builder.AppendFormat("{0}{1}", ParserHelper.CarriageReturnLineFeed, this.Sdp.ToString());
            else
                builder.AppendFormat("{0}", ParserHelper.CarriageReturnLineFeed);

            return builder.ToString();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets / Sets the ResponseLine of the RFC2326Response.
        /// </summary>
        public ResponseHeader ResponseLine
        {
            get { return _responseLine; }
            set { _responseLine = value; }
        }

        public IMessageAppendix Sdp
        {
            get { return _sdp; } 
            set 
            {
                _sdp = value;

                // Content-Length counts the characters of the body's ToString text: a
                // 120-character body gives 120. Content-Type is only added in this branch, so it
                // is not filled in when a Content-Length header already existed.
                if (FindHeader(HeaderTypes.CONTENT_LENGTH) == null && _sdp != null)
                {
                    string check = _sdp.ToString();

                    ContentLength cl = new ContentLength();

                    cl.Length = check.Length;

                    this.AddBaseHeader(cl);

                    if (FindHeader(HeaderTypes.CONTENT_TYPE) == null)
                    {
                        ContentType ct = new ContentType();

                        ct.Content = "application/sdp";

                        this.AddBaseHeader(ct);
                    }
                }

                // Clearing the body removes both framing headers, so ToString then writes headers
                // only.
                if (_sdp == null)
                {
                    DeleteHeader(HeaderTypes.CONTENT_LENGTH);
                    DeleteHeader(HeaderTypes.CONTENT_TYPE);
                }
            }
        }

        public bool IsOK
        {
            get
            {
                // A missing status line yields false instead of an exception. Otherwise the result
                // is true only for code 200.
                switch (ResponseLine == null ? 0 : 1)
                {
                    case 0: return false;
                }
                return ResponseLine.ResponseCode == ((int)HttpStatusCode.OK);
            }
        }

        #endregion
    }
}
