/*
 * Holds the Server header value as a plain string. Parse stores the text it reads from the line's
 * start up to ParserHelper.CarriageReturn, and ToString writes it back after a "Server: " prefix
 * and ends it with ParserHelper.CarriageReturnLineFeed.
 */
namespace EvtaFen.Protocols.Streaming.Rtsp
{
    public class Server : BaseHeader
    {
        public Server()
        {
            HeaderType = HeaderTypes.SERVER;
        }

        private string _ServerInfo;

        public string Content
        {
            get { return _ServerInfo; }
            set { _ServerInfo = value; }
        }

        public override string ToString()
        {
            return string.Format("Server: {0}{1}", _ServerInfo, ParserHelper.CarriageReturnLineFeed);
        }

        /// <summary>
        /// Always returns true, whatever the input. Parse does not look for a "Server:" prefix
        /// itself.
        /// </summary>
        public override bool Parse(string line)
        {
            int start = 0;

            _ServerInfo = ParserHelper.NextStringByToken(line, ref start, ParserHelper.CarriageReturn);

            return true;
        }
    }
}
