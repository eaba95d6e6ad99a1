/*
 * A plain key/value pair of strings, both null until set, with no parsing or validation of its
 * own.
 */
namespace EvtaFen.Protocols.Streaming.Sdp {
    public class AttributeKeyValue {

        private string key;
        public string Key {
            get { return this.key; }
            set { this.key = value; }
        }

        private string value;
        public string Value {
            get { return this.value; }
            set { this.value = value; }
        }

    }

}
