//10.7   TEARDOWN
//
//The TEARDOWN request stops the stream delivery for the given URI, freeing the resources
//associated with it. If the URI is the presentation URI for this presentation, any RTSP session
//identifier associated with the session is no longer valid. Unless all transport parameters are
//defined by the session description, a SETUP request has to be issued before the session can be
//played again.
//
//   C->S: TEARDOWN rtsp://example.com/fizzle/foo RTSP/1.0
//           CSeq: 892
//           Session: 12345678
//
//   S->C: RTSP/1.0 200 OK
//           CSeq: 892


namespace EvtaFen.Protocols.Streaming.Rtsp
{
    /// <summary>
    /// Request that ends delivery for a URI. Parsed by name through RTSPMessage like the other
    /// request types.
    /// </summary>
    public class RTSPTeardown : RTSPRequest
    {

        /// <summary>
        /// Creates a new instance of the RFC2326Teardown class.
        /// </summary>
        public RTSPTeardown() { MethodType = MethodTypes.TEARDOWN; }

        /// <summary>
        /// Creates a new instance of the RFC2326Teardown class.
        /// </summary>
        public RTSPTeardown(URL url)
        {
            // MethodType and the request-line method name are set from the same enum member so
            // they cannot disagree.
            MethodType = MethodTypes.TEARDOWN;

            RequestLine = new RequestHeader();
            RequestLine.RequestURL = url;
            RequestLine.Version = Constants.RTSPVersion;
            // The enum name is written as the wire token "TEARDOWN" and is also the string
            // RTSPMessage matches.
            RequestLine.MethodName = MessageTypes.TEARDOWN.ToString();
        }
    }
}
