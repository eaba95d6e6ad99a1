/*
 * Holds the Require header as one raw string. Parse keeps the line's text up to the carriage
 * return without splitting option tags, and ToString prefixes that text with Require: and ends it
 * with CRLF.
 */
namespace EvtaFen.Protocols.Streaming.Rtsp
{
    public class Require: BaseHeader
    {
        private string content;

        public Require()
        {
            HeaderType = HeaderTypes.REQUIRE;
        }

        public override string ToString()
        {
            return string.Format("Require: {0}{1}", this.content, ParserHelper.CarriageReturnLineFeed);
        }

        public override bool Parse(string line)
        {
            int pos = 0;
            // Nothing is split or validated here, so Parse always returns true.
            content = ParserHelper.NextStringByToken(line, ref pos, ParserHelper.CarriageReturn);

            return true;
        }

        public string Content
        {
            get
            {
                return content;
            }
            set
            {
                content = value;
            }
        }

    }
}
