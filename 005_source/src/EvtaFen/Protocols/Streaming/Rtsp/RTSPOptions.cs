namespace EvtaFen.Protocols.Streaming.Rtsp
{
    //3.4 OPTIONS
    //The behavior is equivalent to that described in [H9.2]. An OPTIONS request may be issued at
    //any time, e.g., if the client is about to try a nonstandard request. It does not influence server
    //state. Example:
    //    C->S: OPTIONS * RTSP/1.0
    //          CSeq: 1
    //          Require: implicit-play
    //          Proxy-Require: gzipped-messages
    //    S->C: RTSP/1.0 200 OK
    //          CSeq: 1
    //          Public: DESCRIBE, SETUP, TEARDOWN, PLAY, PAUSE
    

    public class RTSPOptions : RTSPRequest
    {

        /// <summary>
        /// Creates a new instance of the RFC2326Options class.
        /// </summary>
        public RTSPOptions() { MethodType = MethodTypes.OPTIONS; }

        /// <summary>
        /// Creates a new instance of the RFC2326Options class.
        /// </summary>
        public RTSPOptions(URL url)
        {
            // This constructor builds a complete request line. The parameterless one does not set
            // RequestLine itself; that is the constructor RTSPMessage creates by reflection.
            MethodType = MethodTypes.OPTIONS;

            RequestLine = new RequestHeader();
            RequestLine.RequestURL = url;
            RequestLine.Version = Constants.RTSPVersion;
            // The enum name is the method token on the wire and the same name GetMessageType
            // matches, so renaming the enum member changes both.
            RequestLine.MethodName = MessageTypes.OPTIONS.ToString();
        }

    }
}
