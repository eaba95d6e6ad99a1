namespace EvtaFen.Protocols.Streaming.Rtsp
{
    //10.10 REDIRECT
    //
    //   The notification of an impending redirect allows the client to
    //   make decisions as to what it should do in the event that the
    //   stream becomes unavailable. The optional 'Time' parameter
    //   indicates in seconds the time during which the URL mapping will
    //   still be valid.
    //
    //   C - > S: REDIRECT rtsp://example.com/status RTSP/1.0
    //            CSeq: 732
    //
    //   S - > C: RTSP/1.0 200 OK	/* Ack - Will Comply*/
    //            CSeq: 732
    //            Connection: Close
    //
    //   S - > C: REDIRECT rtsp://example.com/status RTSP/1.0
    //            CSeq: 732
    //            Location: rtsp://bigserver.com:8001
    //            Range: npt=30 -
    //
    //   C - > S: TEARDOWN rtsp://example.com/status RTSP/1.0
    //            CSeq: 943
    //            Session: 0456804596
    //
    //   S - > C: RTSP/1.0 200 OK
    //            CSeq: 943
    //
    //   C - > B: SETUP rtsp://bigserver.com:8001/twister.2h.avi/
    //            trackid = 0 RTSP/1.0
    //            CSeq: 112
    public class RTSPRedirect : RTSPRequest
    {

        /// <summary>
        /// Creates a new instance of the RFC2326Redirect class.
        /// </summary>
        public RTSPRedirect() { MethodType = MethodTypes.REDIRECT; }

        /// <summary>
        /// Creates a new instance of the RFC2326Redirect class.
        /// </summary>
        public RTSPRedirect(URL url)
        {
            // REDIRECT is mapped to this class by method name regardless of direction, so a
            // server-sent REDIRECT parses into the same type. Location and Range are headers added
            // separately.
            MethodType = MethodTypes.REDIRECT;

            RequestLine = new RequestHeader();
            RequestLine.RequestURL = url;
            RequestLine.Version = Constants.RTSPVersion;
            // Uses the enum name as the wire token, which keeps it in line with the lookup in
            // RTSPMessage.
            RequestLine.MethodName = MessageTypes.REDIRECT.ToString();
        }
    }
}
