/*
 * Holds one phone line: Parse stores the whole stripped line in PhoneNumber, and ToString writes
 * it back after a table prefix and ends it with CarriageReturnLineFeed.
 */
using System.Text;
using Names = App.Metadata.Names;

namespace EvtaFen.Protocols.Streaming.Sdp {
    public class SDPPhone : BaseField {

        public SDPPhone() {
            FieldType = FieldTypes.Phone;
        }

        private string phoneNumber;
        public string PhoneNumber {
            get { return phoneNumber; }
            set { phoneNumber = value; }
        }

        /// <summary>
        /// The whole stripped line is kept as written, with no splitting or validation.
        /// </summary>
        public override bool Parse(string stringToParse) {
            string s = ParserHelper.stripStringFromTerminationCharacters(stringToParse);
            PhoneNumber = s;
            return true;
        }

        public override string ToString() {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(Names.StringTable.GetString(289419375));
            sb.AppendFormat(Names.TextDecoder.DecodeText(289419346), PhoneNumber, ParserHelper.CarriageReturnLineFeed);
            return sb.ToString();
        }

    }

}
