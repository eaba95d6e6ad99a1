namespace EvtaFen.Protocols.Streaming.Rtsp
{
    // 10.5   PLAY
    // 
    //   C - > S: PLAY rtsp://audio.example.com/audio RTSP/1.0
    //                 CSeq: 835
    //                 Session: 12345678
    //                 Range: smpte=0:10:00-

    //        S - > C: RTSP/1.0 200 OK
    //                 CSeq: 835

    public class RTSPPlay : RTSPRequest
    {
        /// <summary>
        /// Creates a new instance of the RFC2326Play class.
        /// </summary>
        public RTSPPlay() { MethodType = MethodTypes.PLAY; }

        /// <summary>
        /// Creates a new instance of the RFC2326Play class.
        /// </summary>
        public RTSPPlay(URL url)
            : base()
        {
            // Builds a request line for the URL with the fixed protocol version. Headers such as
            // Session or Range are added separately.
            MethodType = MethodTypes.PLAY;

            RequestLine = new RequestHeader();
            RequestLine.RequestURL = url;
            RequestLine.Version = Constants.RTSPVersion;
            // The token written here is the enum name, and incoming PLAY requests are recognised
            // by the same string.
            RequestLine.MethodName = MessageTypes.PLAY.ToString();
        }
    }
}
