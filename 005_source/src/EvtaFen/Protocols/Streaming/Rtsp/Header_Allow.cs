/*
 * Holds the text of an Allow header. ToString writes it back as "Allow: ", the text and CRLF.
 * Parse keeps what NextStringByToken reads from the start of the line up to CarriageReturn.
 */
namespace EvtaFen.Protocols.Streaming.Rtsp
{
    public class Allow : BaseHeader
    {
        public Allow()
        {
            HeaderType = HeaderTypes.ALLOW;
        }

        private string _Content;

        public string Content
        {
            get { return _Content; }
            set { _Content = value; }
        }

        public override string ToString()
        {
            return string.Format("Allow: {0}{1}", _Content, ParserHelper.CarriageReturnLineFeed);
        }

        public override bool Parse(string line)
        {
            int start = 0;

            _Content = ParserHelper.NextStringByToken(line, ref start, ParserHelper.CarriageReturn);

            // Parse accepts any line, an empty one included.
            return true;
        }
    }
}
