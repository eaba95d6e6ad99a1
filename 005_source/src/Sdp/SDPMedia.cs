/*
 * Represents one media description: the media line's type, port, transport and format list, plus
 * SubFields for the lines that follow it. SDPMessage.Parse fills SubFields, and ToString writes
 * the media line first and then each sub-field, so the output keeps that nesting. FindRtpMap and
 * FindAttribute search only this media's attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Names = App.Metadata.Names;
using Tables = Text.Tables;

namespace EvtaFen.Protocols.Streaming.Sdp {

    public class SDPMedia : BaseField {

        public SDPMedia() {
            this.FieldType = FieldTypes.Media;
        }

        private string media;
        public string Media {
            get { return this.media; }
            set { this.media = value; }
        }

        private string port;
        public string Port {
            get { return this.port; }
            set { this.port = value; }
        }

        private string transport;
        public string Transport {
            get { return this.transport; }
            set { this.transport = value; }
        }

        /// <summary>
        /// Format entries in line order; Parse only appends, so parsing twice into one object
        /// duplicates them.
        /// </summary>
        private System.Collections.Generic.List<string> mediaFormats
            = new System.Collections.Generic.List<string>();
        public System.Collections.Generic.List<string> MediaFormats {
            get { return this.mediaFormats; }
        }

        /// <summary>
        /// Fields that belong to this media section, in order, added by SDPMessage.Parse.
        /// </summary>
        private System.Collections.Generic.List<BaseField> subFields
            = new System.Collections.Generic.List<BaseField>();
        public System.Collections.Generic.List<BaseField> SubFields {
            get { return this.subFields; }
        }

        /// <summary>
        /// Returns the first non-property attribute whose key equals the table key and whose main
        /// value equals mediaFormat. The value compared is only the text up to the attribute's
        /// value delimiter, not the following pairs.
        /// </summary>
        public SDPAttribute FindRtpMap(string mediaFormat) {
            foreach(BaseField field in this.subFields) {
                if (field.FieldType == FieldTypes.Attribute) {
                    SDPAttribute a = (SDPAttribute)field;
                    if (!a.IsProperty && a.KeyValue.Key == Tables.XorStringDecoderA.Decode(289419384) && a.KeyValue.Value == mediaFormat)
                        return a;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first attribute with this key, whether a property or a key/value attribute,
        /// or null.
        /// </summary>
        public SDPAttribute FindAttribute(string key) {
            foreach(BaseField field in this.subFields) {
                if (field.FieldType == FieldTypes.Attribute) {
                    SDPAttribute a = (SDPAttribute)field;
                    if (a.KeyValue.Key == key)
                        return a;
                }
            }

            return null;
        }

        /// <summary>
        /// The first three pieces fill Media, Port and Transport; every piece after them is a media
        /// format.
        /// </summary>
        public override bool Parse(string stringToParse) {
            string s = ParserHelper.stripStringFromTerminationCharacters(stringToParse );
            int offset = 0;

            this.Media = ParserHelper.NextStringByToken(s, ref offset, Names.TextDecoder.DecodeText(289419390));
            this.Port = ParserHelper.NextStringByToken(s, ref offset, Names.StringLookupA.Lookup(289419390));
            this.Transport = ParserHelper.NextStringByToken(s, ref offset, Names.StringTable.GetString(289419360));

            // Each call moves offset forward, so every remaining piece becomes one format entry
            // until the end of the line.
            while (offset < s.Length) {
                string mediaformat = ParserHelper.NextStringByToken(s, ref offset, Names.StringTable.GetString(289419360));
                this.MediaFormats.Add(mediaformat);
            }

            return true;
        }

        /// <summary>
        /// Writes the media line, each format through a table format string, and
        /// CarriageReturnLineFeed, then appends each sub-field's own ToString.
        /// </summary>
        public override string ToString() {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(Names.StringTable.GetString(289419375));
            sb.AppendFormat(Names.TextDecoder.DecodeText(289419387), this.Media, this.Port, this.Transport);
            for (int i = 0, len = this.MediaFormats.Count; i < len; i++) {
                sb.AppendFormat(Names.StringTable.GetString(289419390), this.MediaFormats[i]);
            }

            sb.AppendFormat(Tables.BoxWriter.GetString(289419375), ParserHelper.CarriageReturnLineFeed);
            foreach(BaseField baseField in this.SubFields) {
                sb.Append(baseField.ToString());
            }

            return sb.ToString();
        }

    }

}
