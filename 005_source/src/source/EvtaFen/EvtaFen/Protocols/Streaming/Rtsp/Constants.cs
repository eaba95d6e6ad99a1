namespace EvtaFen.Protocols.Streaming.Rtsp
{
    public class Constants
    {
        public Constants()
        {
        }

        public static string RTSPVersion
        {
            get {
                return "RTSP/1.0";
            }
        }
    }
}
