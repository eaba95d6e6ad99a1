namespace EvtaFen.Protocols.Streaming.Rtsp
{
    //C->S: SETUP rtsp://example.com/foo/bar/baz.rm RTSP/1.0
    //CSeq: 302
    //Transport: RTP/AVP;unicast;client_port=4588-4589
    //S->C: RTSP/1.0 200 OK
    //CSeq: 302
    //Date: 23 Jan 1997 15:35:06 GMT
    //Session: 47112344
    //Location: rtsp://example.com/foo/bar/baz.rm
    //Transport: RTP/AVP;unicast;client_port=4588-4589;server_port=6256-6257

    public class RTSPSetup : RTSPRequest
    {

        /// <summary>
        /// Creates a new instance of the RFC2326Setup class.
        /// </summary>
        public RTSPSetup() { MethodType = MethodTypes.SETUP; }

        /// <summary>
        /// Creates a new instance of the RFC2326Setup class.
        /// </summary>
        public RTSPSetup(URL url)
            : base()
        {
            // Creates the SETUP request line for the URL. The Transport header is added
            // separately.
            MethodType = MethodTypes.SETUP;

            RequestLine = new RequestHeader();
            RequestLine.RequestURL = url;
            RequestLine.Version = Constants.RTSPVersion;
            // The method token is the enum name, matching the lookup used when parsing incoming
            // SETUP requests.
            RequestLine.MethodName = MessageTypes.SETUP.ToString();
        }
    }
}
