/*
 * Holds one session-name line: Parse stores the whole stripped line in Name, and ToString writes
 * it back after a table prefix and ends it with CarriageReturnLineFeed.
 */
using System.Text;
using Names = App.Metadata.Names;

namespace EvtaFen.Protocols.Streaming.Sdp {
    public class SDPSession : BaseField {

        public SDPSession() {
            FieldType = FieldTypes.Session;
        }

        private string name;
        public string Name {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Name takes the entire stripped line, spaces included.
        /// </summary>
        public override bool Parse(string stringToParse) {
            string s = ParserHelper.stripStringFromTerminationCharacters(stringToParse);
            Name = s;
            return true;
        }

        public override string ToString() {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(Names.StringTable.GetString(289419375));
            sb.AppendFormat(Names.TextDecoder.DecodeText(289419375), Name, ParserHelper.CarriageReturnLineFeed);
            return sb.ToString();
        }

    }

}
