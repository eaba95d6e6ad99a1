/*
 * Holds one connection line as network type, address type and address. The constructor fills both
 * types with table defaults, which Parse overwrites. Parse reads the three pieces in order through
 * one offset, and ToString writes them back in that order followed by CarriageReturnLineFeed.
 */
using System.Linq;
using System.Text;
using Names = App.Metadata.Names;

namespace EvtaFen.Protocols.Streaming.Sdp {
    public class SDPConnection : BaseField {

        /// <summary>
        /// Address has no default and stays null until Parse runs or a caller sets it.
        /// </summary>
        public SDPConnection() {
            this.FieldType = FieldTypes.Connection;
            this.NetworkType = Names.StringLookupA.Lookup(289419389);
            this.AddressType = Names.TextDecoder.DecodeText(289419388);
        }

        private string networkType;
        public string NetworkType {
            get { return this.networkType; }
            set { this.networkType = value; }
        }

        private string addressType;
        public string AddressType {
            get { return this.addressType; }
            set { this.addressType = value; }
        }

        private string address;
        public string Address {
            get { return this.address; }
            set { this.address = value; }
        }

        public override bool Parse(string stringToParse) {
            string s = ParserHelper.stripStringFromTerminationCharacters(stringToParse);
            int offset = 0;
            this.NetworkType = ParserHelper.NextStringByToken(s, ref offset, Names.TextDecoder.DecodeText(289419390));
            this.AddressType = ParserHelper.NextStringByToken(s, ref offset, Names.StringLookupA.Lookup(289419390));
            // Address is the third piece; text after its delimiter is dropped.
            this.Address = ParserHelper.NextStringByToken(s, ref offset, Names.StringTable.GetString(289419360));
            return true;
        }

        public override string ToString() {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(Names.StringTable.GetString(289419375));
            sb.AppendFormat(Names.TextDecoder.DecodeText(289419389), this.NetworkType, this.AddressType, this.Address, ParserHelper.CarriageReturnLineFeed);
            return sb.ToString();
        }

    }

}
