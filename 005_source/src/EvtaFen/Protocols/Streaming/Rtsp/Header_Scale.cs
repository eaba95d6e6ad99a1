/*
 * Holds the Scale header value as a plain string. Parse stores the text it reads from the line's
 * start up to ParserHelper.CarriageReturn, and ToString writes it back after a "Scale: " prefix
 * and ends it with ParserHelper.CarriageReturnLineFeed.
 */
namespace EvtaFen.Protocols.Streaming.Rtsp
{
    public class Scale : BaseHeader
    {
        public Scale()
        {
            HeaderType = HeaderTypes.SCALE;
        }

        private string _Scale;

        public string Content
        {
            get { return _Scale; }
            set { _Scale = value; }
        }

        public override string ToString()
        {
            return string.Format("Scale: {0}{1}", _Scale, ParserHelper.CarriageReturnLineFeed);
        }

        /// <summary>
        /// Always returns true. The value is not checked as a number, so an empty line still counts
        /// as a successful parse.
        /// </summary>
        public override bool Parse(string line)
        {
            int start = 0;

            _Scale = ParserHelper.NextStringByToken(line, ref start, ParserHelper.CarriageReturn);

            return true;
        }
    }
}
