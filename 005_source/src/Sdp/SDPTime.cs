/*
 * Reads and writes an SDP t= line, keeping the start and stop times as unparsed text taken from
 * the first two space-delimited tokens.
 */
namespace EvtaFen.Protocols.Streaming.Sdp {
    public class SDPTime : BaseField {

        public SDPTime() {
            FieldType = FieldTypes.Time;
        }

        private string startTime;
        public string StartTime {
            get { return startTime; }
            set { startTime = value; }
        }

        private string stopTime;
        public string StopTime {
            get { return stopTime; }
            set { stopTime = value; }
        }

        public override bool Parse(string stringToParse) {
            string s = ParserHelper.stripStringFromTerminationCharacters(stringToParse);
            int offset = 0;
            StartTime = ParserHelper.NextStringByToken(s, ref offset, ParserHelper.Space);
            StopTime = ParserHelper.NextStringByToken(s, ref offset, ParserHelper.Space);
            // Always returns true, even when tokens are missing; nothing after the second token is
            // read.
            return true;
        }

        public override string ToString() {
            // StartTime "0" and StopTime "0" give "t=0 0" plus the line terminator.
            return string.Format("t={0} {1}{2}", StartTime, StopTime, ParserHelper.CarriageReturnLineFeed);
        }

    }

}
