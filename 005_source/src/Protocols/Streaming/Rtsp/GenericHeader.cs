/*
 * Splits one header line into a name and a value, and writes them back out as "name value"
 * followed by ParserHelper.CarriageReturnLineFeed. Parse cleans the input first, then reads the
 * two tokens in turn using one shared position.
 */
using System.Text;

using EvtaFen.Protocols.Streaming;

namespace EvtaFen.Protocols.Streaming.Rtsp {
    public class GenericHeader
    {
        public GenericHeader() { }

        private string headerName;
        private string headerValue;

        /// <summary>
        /// Always returns true. prevPosition is passed by ref, so the value token starts where the
        /// space-ended name token stopped.
        /// </summary>
        public virtual bool Parse(string stringToParse)
        {
            int prevPosition = 0;

            string cleanString = ParserHelper.stripStringFromTerminationCharacters(stringToParse);

            HeaderName = ParserHelper.NextStringByToken(cleanString, ref prevPosition, " ");
            HeaderValue = ParserHelper.NextStringByToken(cleanString, ref prevPosition, ParserHelper.CarriageReturn);

            return (true);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0} {1}{2}", HeaderName, HeaderValue, ParserHelper.CarriageReturnLineFeed);
            return (sb.ToString());
        }

        public string HeaderName { get { return (this.headerName); } set { this.headerName = value; } }
        public string HeaderValue { get { return (this.headerValue); } set { this.headerValue = value; } }

    }
}
