/*
 * Holds one bandwidth line as a modifier and a value. Parse strips the line ending and reads the
 * two pieces in order through a shared offset, each up to its own table token. ToString writes
 * them back after a table prefix and ends with CarriageReturnLineFeed.
 */
using System.Linq;
using System.Text;
using Names = App.Metadata.Names;

namespace EvtaFen.Protocols.Streaming.Sdp {
    public class SDPBandwidth : BaseField {

        public SDPBandwidth() {
            this.FieldType = FieldTypes.Bandwidth;
        }

        private string modifier;
        public string Modifier {
            get { return this.modifier; }
            set { this.modifier = value; }
        }

        private string value;
        public string Value {
            get { return this.value; }
            set { this.value = value; }
        }

        /// <summary>
        /// Anything after the value's delimiter is ignored.
        /// </summary>
        public override bool Parse(string stringToParse) {
            string s = ParserHelper.stripStringFromTerminationCharacters(stringToParse);
            int offset = 0;
            this.Modifier = ParserHelper.NextStringByToken(s, ref offset, Names.TextDecoder.DecodeText(289419332));
            this.Value = ParserHelper.NextStringByToken(s, ref offset, Names.StringLookupA.Lookup(289419390));
            return true;
        }

        public override string ToString() {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(Names.StringTable.GetString(289419375));
            sb.AppendFormat(Names.TextDecoder.DecodeText(289419358), this.Modifier, this.Value, ParserHelper.CarriageReturnLineFeed);
            return sb.ToString();
        }

    }

}
