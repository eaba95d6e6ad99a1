/*
 * Holds one information line: Parse stores the whole stripped line in Title, and ToString formats
 * it back after a table prefix and ends it with CarriageReturnLineFeed.
 */
using System.Text;
using Names = App.Metadata.Names;

namespace EvtaFen.Protocols.Streaming.Sdp {
    public class SDPInfo : BaseField {

        public SDPInfo() {
            FieldType = FieldTypes.Info;
        }

        private string title;
        public string Title {
            get { return title; }
            set { title = value; }
        }

        /// <summary>
        /// Inner spaces and separators are kept as written.
        /// </summary>
        public override bool Parse(string stringToParse) {
            string s = ParserHelper.stripStringFromTerminationCharacters(stringToParse);
            Title = s;
            return true;
        }

        public override string ToString() {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(Names.StringTable.GetString(289419375));
            sb.AppendFormat(Names.TextDecoder.DecodeText(289419309), Title, ParserHelper.CarriageReturnLineFeed);
            return sb.ToString();
        }

    }

}
