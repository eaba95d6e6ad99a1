/*
 * Holds the whole text of a Transport header. ToString writes it back as "Transport: ", the text
 * and CRLF. Parse keeps what NextStringByToken reads up to CarriageReturn.
 */
namespace EvtaFen.Protocols.Streaming.Rtsp
{
    //Transport: RTP/AVP/TCP;unicast;interleaved=0-1
    public class Transport : BaseHeader
    {
        public Transport()
        {
            HeaderType = HeaderTypes.TRANSPORT;
        }

        private string _Content;

        public string Content
        {
            get { return _Content; }
            set { _Content = value; }
        }

        /// <summary>
        /// The interleaved channels of RTP over the RTSP connection, "0-1"; empty when not interleaved.
        /// </summary>
        public string Interleaved
        {
            // The value is looked up again from _Content on every read, so it follows each Parse
            // or each new Content.
            get { return ParserHelper.FindKeyValue(_Content, "interleaved"); }
        }

        public override string ToString()
        {
            return string.Format("Transport: {0}{1}", _Content, ParserHelper.CarriageReturnLineFeed);
        }

        public override bool Parse(string line)
        {
            int start = 0;

            _Content = ParserHelper.NextStringByToken(line, ref start, ParserHelper.CarriageReturn);

            // Parse accepts any line and does not check the transport parameters.
            return true;
        }
    }
}
