/*
 * Keeps the value of an SDP v= line as text: Parse stores the stripped string unchecked and always
 * returns true.
 */
namespace EvtaFen.Protocols.Streaming.Sdp {
    public class SDPVersion : BaseField {

        public SDPVersion() {
            FieldType = FieldTypes.Version;
        }

        private string version;
        public string Version {
            get { return version; }
            set { version = value; }
        }

        public override bool Parse(string stringToParse) {
            Version = ParserHelper.stripStringFromTerminationCharacters(stringToParse);
            return true;
        }

        public override string ToString() {
            // Version "0" is written as "v=0" followed by the line terminator.
            return string.Format("v={0}{1}", Version, ParserHelper.CarriageReturnLineFeed);
        }

    }

}
