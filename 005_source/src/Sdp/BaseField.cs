namespace EvtaFen.Protocols.Streaming.Sdp {
    // a line of an SDP message ("x=..."): each field class parses the text after "x=" and
    // writes itself back with ToString() as a whole line
    public abstract class BaseField {

        private FieldTypes fieldType;
        public FieldTypes FieldType {
            get { return this.fieldType; }
            set { this.fieldType = value; }
        }

        public abstract bool Parse(string stringToParse);

    }

}
