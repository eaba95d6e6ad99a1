/*
 * Parses and writes one attribute line of a session description. Parse reads the key, then decides
 * whether the line holds only a key (IsProperty true) or a key with a value (IsProperty false),
 * and collects any further pairs into KeyValueList. ToString writes the same two forms back, and
 * SDPMedia and SDPMessage look attributes up by KeyValue.Key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Names = App.Metadata.Names;
using Tables = Text.Tables;

namespace EvtaFen.Protocols.Streaming.Sdp {

    public class SDPAttribute : BaseField {

        /// <summary>
        /// A new attribute starts as a key-only property with its own empty AttributeKeyValue;
        /// Parse and CreateKeyValue both rely on KeyValue already existing.
        /// </summary>
        public SDPAttribute() {
            this.FieldType = FieldTypes.Attribute;
            this.IsProperty = true;
            this.KeyValue = new AttributeKeyValue();
        }

        private AttributeKeyValue keyValue;
        public AttributeKeyValue KeyValue {
            get { return this.keyValue; }
            set { this.keyValue = value; }
        }

        /// <summary>
        /// Extra key/value pairs that follow the main value on the same line. Only Parse fills the
        /// list, and it is never cleared, so a second Parse on the same object appends to it.
        /// </summary>
        private System.Collections.Generic.List<AttributeKeyValue> keyValueList
            = new System.Collections.Generic.List<AttributeKeyValue>();
        public System.Collections.Generic.List<AttributeKeyValue> KeyValueList {
            get { return this.keyValueList; }
        }

        private bool isProperty;
        public bool IsProperty {
            get { return this.isProperty; }
            set { this.isProperty = value; }
        }

        /// <summary>
        /// Always returns true. A line with no separator right after the key, or with nothing after
        /// that separator, stays a property that has only a key.
        /// </summary>
        public override bool Parse(string stringToParse) {
            string cr = Tables.BoxWriter.GetString(289419372);
            string s = ParserHelper.stripStringFromTerminationCharacters(stringToParse);
            s = s.Replace(Tables.XorStringDecoderB.Decode(289419368), Names.TextDecoder.DecodeText(289419368));
            s = s.Replace(Tables.XorStringDecoderC.Decode(289419365), Names.StringDecoder.Decode(289419365));
            int offset = 0;
            string attributeKey = ParserHelper.NextStringByToken(s, ref offset, Tables.XorStringDecoderA.Decode(289419369));
            this.KeyValue.Key = attributeKey;
            int colonIndex = s.IndexOf(Names.StringDecoder.Decode(289419364));
            // The key counts as followed by a value only when the first occurrence of the
            // looked-up string is exactly where the key ended. If that string is absent, IndexOf
            // gives -1 and the check compares 0 with an offset of at least 1, so the attribute
            // stays a property.
            if ((colonIndex + 1) != offset)
                return true;

            this.IsProperty = false;
            if (offset >= s.Length) {
                this.IsProperty = true;
                return true;
            }

            // A key starting with 'x' reads its value up to CarriageReturn, which the stripping
            // step has already cut from s, so the value takes the rest of the line and the loop
            // below adds nothing.
            if (this.KeyValue.Key[0] == 'x')
                cr = ParserHelper.CarriageReturn;

            this.KeyValue.Value = ParserHelper.NextStringByToken(s, ref offset, cr);
            // Each pass reads one key and one value; only the key is trimmed. NextStringByToken
            // always moves offset forward while offset < Length, so the loop ends.
            while (offset < s.Length) {
                AttributeKeyValue AttributeKeyValue = new AttributeKeyValue();
                string k = ParserHelper.NextStringByToken(s, ref offset, Names.StringTable.GetString(289419369));
                string v = ParserHelper.NextStringByToken(s, ref offset, Tables.XorStringDecoderA.Decode(289419368));
                AttributeKeyValue.Key = k.Trim();
                AttributeKeyValue.Value = v;
                this.KeyValueList.Add(AttributeKeyValue);
            }

            return true;
        }

        /// <summary>
        /// A property is written as its key followed by CRLF. Otherwise the key and value come
        /// first, then a separator if there are extra pairs, then each pair, each value written
        /// only if it is non-empty.
        /// </summary>
        public override string ToString() {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(Names.StringTable.GetString(289419368));
            if (this.IsProperty) {
                sb.AppendFormat(Names.StringTable.GetString(289419367), this.KeyValue.Key, ParserHelper.CarriageReturnLineFeed);
                return sb.ToString();
            }

            sb.AppendFormat(Names.StringDecoder.Decode(289419363), this.KeyValue.Key, this.KeyValue.Value);
            if (this.KeyValueList.Count > 0) {
                sb.Append(Tables.XorStringDecoderC.Decode(289419364));
            }
            int x = 0;
            foreach(AttributeKeyValue kv in this.KeyValueList) {
                x++;
                sb.AppendFormat(Tables.XorStringDecoderA.Decode(289419367), kv.Key);
                if (kv.Value != null && kv.Value.Length > 0)
                    sb.AppendFormat(Names.StringDecoder.Decode(289419362), kv.Value);

                // The counter x puts a separator between pairs but not after the last one.
                if (x < this.KeyValueList.Count)
                    sb.Append(Tables.XorStringDecoderA.Decode(289419368));
            }

            sb.AppendFormat(Tables.XorStringDecoderA.Decode(289419367), ParserHelper.CarriageReturnLineFeed);
            return sb.ToString();
        }

        /// <summary>
        /// Linear search for the first extra pair whose key matches exactly, using case-sensitive
        /// ordinal comparison; returns null when there is none.
        /// </summary>
        public AttributeKeyValue FindKeyValue(string key) {
            if (this.KeyValueList.Count == 0)
                return null;
            for (int i = 0; i < this.KeyValueList.Count; i++) {
                AttributeKeyValue AttributeKeyValue = this.KeyValueList[i];
                if (AttributeKeyValue.Key == key)
                    return AttributeKeyValue;
            }

            return null;
        }

        /// <summary>
        /// The nested KeyValue = { ... } initializer sets Key and Value on the AttributeKeyValue
        /// the constructor created, rather than replacing it.
        /// </summary>
        public static SDPAttribute CreateKeyValue(string key, string value) {
            return new SDPAttribute() { 
                IsProperty = false,
                KeyValue = {
                    Key = key,
                    Value = value
                }
            };
        }

    }

}
