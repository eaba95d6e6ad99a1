/*
 * Represents an RTSP GET_PARAMETER request. Only the URL constructor builds a request line,
 * filling it with that URL, the RTSP version constant and the GET_PARAMETER method name.
 */
using System;

namespace EvtaFen.Protocols.Streaming.Rtsp
{
    /// <summary>
    /// RTSPGetParameter
    /// 
    /// </summary>
    public class RTSPGetParameter : RTSPRequest
    {
        public RTSPGetParameter()
        {
            MethodType = MethodTypes.GET_PARAMETER;
        }

        public RTSPGetParameter(URL url)
        {
            MethodType = MethodTypes.GET_PARAMETER;
            this.RequestLine = new RequestHeader();
            RequestLine.RequestURL = url;
            RequestLine.Version = Constants.RTSPVersion;
            RequestLine.MethodName = "GET_PARAMETER";
        }
    }
}
