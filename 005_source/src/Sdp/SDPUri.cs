/*
 * Keeps the stripped value of an SDP u= line as Uri without checking its form. Parse always
 * returns true, and ToString writes the value back after "u=".
 */
namespace EvtaFen.Protocols.Streaming.Sdp {
    public class SDPUri : BaseField {

        public SDPUri() {
            FieldType = FieldTypes.Uri;
        }

        private string uri;
        public string Uri {
            get { return uri; }
            set { uri = value; }
        }

        public override bool Parse(string stringToParse) {
            Uri = ParserHelper.stripStringFromTerminationCharacters(stringToParse);
            return true;
        }

        public override string ToString() {
            return string.Format("u={0}{1}", Uri, ParserHelper.CarriageReturnLineFeed);
        }

    }

}
