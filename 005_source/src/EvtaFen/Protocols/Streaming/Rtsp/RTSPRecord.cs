namespace EvtaFen.Protocols.Streaming.Rtsp
{
    //10.11 RECORD

    //The RECORD request may contain a Range header field (Section 12.29) to specify a range of
    //time in which the media was to be recorded. If no time range was specified, the presentation
    //description should contain the recording time.
    //The server should reply with a Range header field to indicate the actual range of time
    //which was recorded. The request contains an overall range, and the response indicates the
    //clock value of the first frame and the clock of the last frame.
    //   C - > S: RECORD rtsp://example.com/meeting/audiotrack RTSP/1.0
    //                 Session: 12345678
    //                 Range: clock=19960213T143205Z-
    //
    //        S - > C: RTSP/1.0 200 OK
    //                 CSeq: 835
    //                 Session: 12345678
    //                 Range: clock=19960213T143205Z-19960213T144205Z

    public class RTSPRecord : RTSPRequest
    {
        /// <summary>
        /// Creates a new instance of the RFC2326Record class.
        /// </summary>
        public RTSPRecord() { MethodType = MethodTypes.RECORD; }

        /// <summary>
        /// Creates a new instance of the RFC2326Record class.
        /// </summary>
        public RTSPRecord(URL url)
            : base()
        {
            // Builds the request line for the URL. A Range header for the recording window is not
            // added here and must be attached separately.
            MethodType = MethodTypes.RECORD;

            RequestLine = new RequestHeader();
            RequestLine.RequestURL = url;
            RequestLine.Version = Constants.RTSPVersion;
            // The enum name doubles as the method token, so it must match what RTSPMessage
            // compares against when parsing an incoming RECORD.
            RequestLine.MethodName = MessageTypes.RECORD.ToString();
        }
    }
}
