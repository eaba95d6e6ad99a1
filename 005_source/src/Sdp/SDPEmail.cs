/*
 * Holds one email line: Parse stores the whole stripped line in EmailAddress, and ToString writes
 * it back after a table prefix and ends it with CarriageReturnLineFeed.
 */
using System.Text;
using Names = App.Metadata.Names;

namespace EvtaFen.Protocols.Streaming.Sdp {
    public class SDPEmail : BaseField {

        public SDPEmail() {
            FieldType = FieldTypes.Email;
        }

        private string emailAddress;
        public string EmailAddress {
            get { return emailAddress; }
            set { emailAddress = value; }
        }

        /// <summary>
        /// The rest of the line is stored whole, with no splitting or trimming.
        /// </summary>
        public override bool Parse(string stringToParse) {
            string s = ParserHelper.stripStringFromTerminationCharacters(stringToParse);
            EmailAddress = s;
            return true;
        }

        public override string ToString() {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(Names.StringTable.GetString(289419375));
            sb.AppendFormat(Names.TextDecoder.DecodeText(289419386), EmailAddress, ParserHelper.CarriageReturnLineFeed);
            return sb.ToString();
        }

    }

}
