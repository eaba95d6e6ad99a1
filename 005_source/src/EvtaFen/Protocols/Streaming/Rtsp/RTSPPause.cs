namespace EvtaFen.Protocols.Streaming.Rtsp
{
    //10.6   PAUSE
    //
    //   C - > S: PAUSE rtsp://example.com/fizzle/foo RTSP/1.0
    //                 CSeq: 834
    //                 Session: 12345678

    //        S - > C: RTSP/1.0 200 OK
    //                 CSeq: 834

    //        C - > S: PAUSE rtsp://example.com/fizzle/foo RTSP/1.0
    //                 CSeq: 835
    //                 Session: 12345678

    //        S - > C: RTSP/1.0 200 OK
    //                 CSeq: 835

    public class RTSPPause : RTSPRequest
    {
        /// <summary>
        /// Creates a new instance of the RFC2326Pause class.
        /// </summary>
        public RTSPPause() { MethodType = MethodTypes.PAUSE; }

        /// <summary>
        /// Creates a new instance of the RFC2326Pause class.
        /// </summary>
        public RTSPPause(URL url)
            : base()
        {
            // Sets both the method type and a request line for the given URL, so the request can
            // be serialised without parsing first.
            MethodType = MethodTypes.PAUSE;

            RequestLine = new RequestHeader();
            RequestLine.RequestURL = url;
            RequestLine.Version = Constants.RTSPVersion;
            // The method token comes from the enum name, "PAUSE", so it must stay identical to the
            // name RTSPMessage uses for lookup.
            RequestLine.MethodName = MessageTypes.PAUSE.ToString();
        }
    }
}
