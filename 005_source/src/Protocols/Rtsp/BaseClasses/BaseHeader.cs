namespace EvtaFen.Protocols.Streaming.Rtsp
{
    /// <summary>
    /// BaseHeader
    /// 
    /// A header line of an RTSP message: each header class parses its value and writes itself back
    /// with ToString() as "Name: value" CRLF.
    /// </summary>
    public abstract class BaseHeader
    {
        private HeaderTypes headerType;

        public HeaderTypes HeaderType
        {
            get
            {
                return headerType;
            }
            set
            {
                headerType = value;
            }
        }

        public abstract bool Parse(string line);
    }
}
