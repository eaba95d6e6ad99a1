/*
 * Represents an RTSP ANNOUNCE request. The URL constructor also builds the request line from the
 * given URL, the RTSP version constant and the ANNOUNCE method name.
 */
using System;

namespace EvtaFen.Protocols.Streaming.Rtsp
{  
    /// <summary>
    /// RTSPAnnounce
    /// </summary>
    public class RTSPAnnounce : RTSPRequest
    {
        public RTSPAnnounce()
        {
            MethodType = MethodTypes.ANNOUNCE;
        }

        /// <summary>
        /// The parameterless constructor above does not create a RequestLine here.
        /// </summary>
        public RTSPAnnounce(URL url)
        {
            MethodType = MethodTypes.ANNOUNCE;
            this.RequestLine = new RequestHeader();
            RequestLine.RequestURL = url;
            RequestLine.Version = Constants.RTSPVersion;
            RequestLine.MethodName = "ANNOUNCE";
        }

    }
}
