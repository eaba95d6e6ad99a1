/*
 * Holds one origin line as six values: username, session ID, version, network type, address type
 * and address. Parse strips the line ending and reads them in that order through one shared
 * offset, each up to its own table token. ToString writes all six back in the same order and ends
 * with CarriageReturnLineFeed.
 */
using System;
using System.Linq;
using System.Text;
using Names = App.Metadata.Names;
using Tables = Text.Tables;

namespace EvtaFen.Protocols.Streaming.Sdp {
    public class SDPOrigin : BaseField {

        public SDPOrigin() {
            this.FieldType = FieldTypes.Origin;
        }

        private string username;
        public string Username {
            get { return this.username; }
            set { this.username = value; }
        }

        private string sessionID;
        public string SessionID {
            get { return this.sessionID; }
            set { this.sessionID = value; }
        }

        private string version;
        public string Version {
            get { return this.version; }
            set { this.version = value; }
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

        /// <summary>
        /// Each piece ends at its own token, so the delimiter can differ between positions. If the
        /// line has fewer pieces, the later properties get whatever NextStringByToken returns at
        /// the end of the string.
        /// </summary>
        public override bool Parse(string stringToParse) {
            string s = ParserHelper.stripStringFromTerminationCharacters(stringToParse);
            int offset = 0;
            this.Username = ParserHelper.NextStringByToken(s, ref offset, Names.TextDecoder.DecodeText(289419390));
            this.SessionID = ParserHelper.NextStringByToken(s, ref offset, Names.StringLookupA.Lookup(289419390));
            this.Version = ParserHelper.NextStringByToken(s, ref offset, Names.StringTable.GetString(289419360));
            this.NetworkType = ParserHelper.NextStringByToken(s, ref offset, Names.StringDecoder.Decode(289419332));
            this.AddressType = ParserHelper.NextStringByToken(s, ref offset, Tables.StringTableA.GetString(289419330));
            this.Address = ParserHelper.NextStringByToken(s, ref offset, Tables.XorStringDecoderB.Decode(289419331));
            return true;
        }

        /// <summary>
        /// All six properties go into one format string with CarriageReturnLineFeed last, so unset
        /// values are formatted as empty text.
        /// </summary>
        public override string ToString() {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(Names.StringTable.GetString(289419375));
            sb.AppendFormat(Names.TextDecoder.DecodeText(289419345), this.Username, this.SessionID, this.Version, this.NetworkType, this.AddressType, this.Address, ParserHelper.CarriageReturnLineFeed);
            return sb.ToString();
        }

    }

}
