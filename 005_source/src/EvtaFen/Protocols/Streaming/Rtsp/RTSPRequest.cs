using System.Text;
using EvtaFen.Protocols.Streaming.Sdp;
namespace EvtaFen.Protocols.Streaming.Rtsp
{
    /// <summary>
    /// This class represents a general RFC2326Request.
    /// </summary>
    public class RTSPRequest : BaseMessage
    {
        #region Member Variables

        private MethodTypes _methodType;

        /// <summary>
        /// Contains the RequestLine of the RFC2326Request.
        /// </summary>
        private RequestHeader _requestLine;

        private SDPMessage _sdp;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of the RFC2326Request class.
        /// </summary>
        public RTSPRequest()
        {
            MessageType = MessageTypes.REQUEST;
            Sdp = null;
        }

        #endregion

        #region Methods

        public override bool Parse(string stringToparse)
        {
            ParseHeaderStringList(stringToparse);

            // Text without any header line cannot be a request.
            switch (StringHeaderCount)
            {
                case 0:
                    {
                        return false;
                    }
            }

            string requestString = get_StringHeaders(0);
            RequestHeader rh = new RequestHeader();

            if (!rh.Parse(requestString))
            {
                // A bad request line leaves RequestLine null and the headers unread.
                RequestLine = null;
                return false;
            }

            RequestLine = rh;

            /* Parse each header line of the request.*/
            for (int i = 1; i < StringHeaderCount; i++)
            {
                string current = get_StringHeaders(i);

                BaseHeader bh = this.ParseHeader(current);

                // Lines for which ParseHeader gives null are dropped.
                if (bh == null) continue;

                AddBaseHeader(bh);
            }

            // Any body is read as SDP. The result of Parse is then the result of the SDP parse.
            if (hasContent)
            {
                Sdp = new SDPMessage();
                return Sdp.Parse(Content);
            }

            return true;
        }

        /// <summary>
        /// Produces a long string message of all data received by the RFC2326Request.
        /// </summary>
        /// <returns>The string to be sent.</returns>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder("");

            // RequestLine must be set before ToString is called.
            builder.AppendFormat("{0}", RequestLine.ToString());

            //Check for the existence of extra header parameters. If they exist then write them out.
            int count = HeaderCount;

            for (int i = 0; i < count; i++)
            {
                builder.AppendFormat("{0}", get_Headers(i));
            }

            count = GenericHeaderCount;

            for (int i = 0; i < count; i++)
            {
                builder.AppendFormat("{0}", get_GenericHeaders(i));
            }
            
            // The blank line that ends the headers is written even when there is no body.
            builder.AppendFormat("{0}", ParserHelper.CarriageReturnLineFeed);

            // The body is written only when both the content flag and Sdp are set.
            if (hasContent && this.Sdp != null)
                builder.AppendFormat("{0}", this.Sdp.ToString());

            return builder.ToString();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Method of the RTSP message
        /// </summary>
        public MethodTypes MethodType
        {
            get { return _methodType; }
            set { _methodType = value; }
        }

        /// <summary>
        /// Gets / Sets the RequestLine of the RFC2326Request.
        /// </summary>
        public RequestHeader RequestLine
        {
            get { return _requestLine; }
            set { _requestLine = value; }
        }


        /// <summary>
        /// SDP message node
        /// </summary>
        public SDPMessage Sdp
        {
            get { return _sdp; }
            set { _sdp = value; }
        }

        #endregion
    }
}
