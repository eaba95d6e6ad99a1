/*
 * Turns one RTSP text message into either an RTSPResponse or a method-specific RTSPRequest
 * subclass, and serializes it back. Parse reads the first space-delimited token. If that token
 * equals Constants.RTSPVersion, the text is a status line. Otherwise GetMessageType maps the token
 * to a request type, which Activator creates. ToString delegates to whichever of Request or
 * Response MessageType selects, and DeepCopy depends on that round trip.
 */
using System;
using System.Windows;

namespace EvtaFen.Protocols.Streaming.Rtsp
{
    public class RTSPMessage
    {
        #region Enums

        private MessageTypes _type;

        #endregion

        #region Members

        private RTSPRequest _request;

        private RTSPResponse _response;

        #endregion

        #region Constructors

        public RTSPMessage()
        {
        }

        #endregion

        #region Methods

        public bool Parse(string stringToParse)
        {
            // Trimming stops leading whitespace from becoming the first token. The sub-parsers
            // still receive the untouched stringToParse so they see every header line.
            var line = ParserHelper.stripStringFromTerminationCharacters(stringToParse).Trim();
            int commandStart = 0;
            String method = ParserHelper.NextStringByToken(line, ref commandStart, ParserHelper.Space);

            // A response status line begins with the version string, while a request line begins
            // with its method name.
            if (method == Constants.RTSPVersion)
            {
                MessageType = MessageTypes.RESPONSE;
                Response = new RTSPResponse();
                return Response.Parse(stringToParse);
            }
                                else
            {
                MessageType = MessageTypes.REQUEST;
                Type t = this.GetMessageType(method);
                // An unmatched method returns false after MessageType is already set to REQUEST.
                // Request keeps whatever value it had before.
                if (t == null) return false;

                Request = (RTSPRequest)Activator.CreateInstance(t);
                return Request.Parse(stringToParse);
            }
        }

        /// <summary>
        /// Uses exact, case-sensitive comparison with the enum names, so "play" matches nothing.
        /// Any method outside these ten gives null.
        /// </summary>
        private Type GetMessageType(string Method)
        {
            if (Method == MessageTypes.OPTIONS.ToString()) return typeof(RTSPOptions);
            else if (Method == MessageTypes.DESCRIBE.ToString()) return typeof(RTSPDescribe);
            else if (Method == MessageTypes.SETUP.ToString()) return typeof(RTSPSetup);
            else if (Method == MessageTypes.PLAY.ToString()) return typeof(RTSPPlay);
            else if (Method == MessageTypes.TEARDOWN.ToString()) return typeof(RTSPTeardown);
            else if (Method == MessageTypes.GET_PARAMETER.ToString()) return typeof(RTSPGetParameter);
            else if (Method == MessageTypes.ANNOUNCE.ToString()) return typeof(RTSPAnnounce);
            else if (Method == MessageTypes.REDIRECT.ToString()) return typeof(RTSPRedirect);
            else if (Method == MessageTypes.PAUSE.ToString()) return typeof(RTSPPause);
            else if (Method == MessageTypes.RECORD.ToString()) return typeof(RTSPRecord);
            
            return null;
        }

        public override String ToString()
        {
            switch (MessageType)
            {
                case MessageTypes.REQUEST:
                    {
                        // Returns the text "null" when the selected part was never parsed or
                        // assigned.
                        if (Request == null) return "null";
                        return Request.ToString();
                    }
                case MessageTypes.RESPONSE:
                    {
                        if (Response == null) return "null";
                        return Response.ToString();
                    }
                default:
                    {
                        return "null";
                    }
            }
        }

        public virtual RTSPMessage DeepCopy()
        {
            RTSPMessage newMessage = new RTSPMessage();

            // Rebuilds the message from its serialized text, so the copy gets newly parsed
            // objects. It returns null when that text does not parse back.
            if (newMessage.Parse(this.ToString()))
                return newMessage;

            return null;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or Sets the MessageType
        /// </summary>
        public MessageTypes MessageType
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// Gets or Sets the Message
        /// </summary>
        public RTSPRequest Request
        {
            get { return _request; }
            set { _request = value; }
        }

        /// <summary>
        /// Gets or Sets the Message
        /// </summary>
        public RTSPResponse Response
        {
            get { return _response; }
            set { _response = value; }
        }

        #endregion
    }
}
