using System;

namespace EvtaFen.Protocols.Streaming.Rtsp
{
    /// <summary>
    /// RTSPDescribe
    /// 
    ///	    request          =  Request-Line       ; Section 5.1
    ///						*( general-header   ; Section 5.2
    ///						 | request-header   ; Section 6
    ///						 | entity-header ); Section 8.1
    ///						CRLF
    ///						[ message-body ]      ; Section 4.3
    /// 
    ///	  Request-Line   =  Method SP Request-URI SP RTSP-Version CRLF
    ///
    ///   request-header =  Accept                      ; Section 6.1
    ///                    | Authorization               ; Section 6.2
    ///                    | From                        ; Section 6.3
    ///                    | If-Modified-Since           ; Section 6.4
    ///                    | Range                       ; Section 6.5
    ///                    | Referer                     ; Section 6.6
    ///                    | Transport                   ; Section 6.7
    ///                    | User-Agent                  ; Section 6.8
    ///                    
    ///                    
    ///             
    /// </summary>
    public class RTSPDescribe : RTSPRequest
    {
        public RTSPDescribe()
        {
            MethodType = MethodTypes.DESCRIBE;
        }

        public RTSPDescribe(URL url)
        {
            MethodType = MethodTypes.DESCRIBE;
            this.RequestLine = new RequestHeader();
            RequestLine.RequestURL = url;
            RequestLine.Version = Constants.RTSPVersion;
            RequestLine.MethodName = "DESCRIBE";
        }
    }
}
