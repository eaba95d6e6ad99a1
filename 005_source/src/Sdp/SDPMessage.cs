/*
 * Builds, parses and writes a full session description as an ordered list of BaseField objects.
 * Parse splits the text into lines, picks a field class from each line's first character through
 * GetTypeByFieldName, and nests every field that follows a media line into that media's SubFields.
 * Create assembles a default description, FindMedia and FindAttribute search top-level fields, and
 * ToString joins each field's text in list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Names = App.Metadata.Names;
using Tables = Text.Tables;

namespace EvtaFen.Protocols.Streaming.Sdp {

    public class SDPMessage : IMessageAppendix {

        public SDPMessage() {
            fields = new System.Collections.Generic.List<BaseField>();
        }

        /// <summary>
        /// Builds a default message: version, origin, connection, time, two attributes, then a
        /// video media when hasVideo and an audio media when hasAudio, in that order.
        /// </summary>
        public static SDPMessage Create(bool hasVideo, bool hasAudio) {
            Random rnd = new Random(System.Environment.TickCount);
            SDPMessage sdpMessage = new SDPMessage();
            SDPVersion sdpv = new SDPVersion();
                sdpv.Version = Names.StringLookupB.Lookup(289419356);
                sdpMessage.Fields.Add(sdpv);

            SDPOrigin sdpo = new SDPOrigin();
                sdpo.Address = Names.TextDecoder.DecodeText(289419351);
                sdpo.AddressType = Names.StringLookupB.Lookup(289419355);
                sdpo.NetworkType = Tables.XorStringDecoderC.Decode(289419330);
                // The session ID is a random non-negative int, with the generator seeded from
                // Environment.TickCount.
                sdpo.SessionID = rnd.Next().ToString();
                sdpo.Username = Tables.BoxWriter.GetString(289419336);
                sdpMessage.Fields.Add(sdpo);

            SDPConnection sdpc = new SDPConnection();
                sdpc.Address = Tables.XorStringDecoderB.Decode(289419332);
                sdpc.AddressType = Names.StringDecoder.Decode(289419325);
                sdpc.NetworkType = Names.StringLookupA.Lookup(289419389);
                sdpMessage.Fields.Add(sdpc);

            SDPTime sdpt = new SDPTime();
                sdpt.StartTime = Names.StringLookupB.Lookup(289419356);
                sdpt.StopTime = Tables.XorStringDecoderA.Decode(289419332);
                sdpMessage.Fields.Add(sdpt);

            // Both attributes are created through CreateKeyValue, so they are written as key/value
            // attributes rather than properties.
            sdpMessage.Fields.Add(SDPAttribute.CreateKeyValue(Tables.XorStringDecoderC.Decode(289419329), Names.StringDecoder.Decode(289419324)));
            sdpMessage.Fields.Add(SDPAttribute.CreateKeyValue(Names.StringTable.GetString(289419358), Tables.XorStringDecoderA.Decode(289419331)));

            if (hasVideo) {
                SDPMedia sdpm = new SDPMedia();
                    sdpm.Transport = Names.TextDecoder.DecodeText(289419350);
                    sdpm.Media = Tables.XorStringDecoderC.Decode(289419328);
                    sdpm.Port = Tables.BoxWriter.GetString(289419379);
                    sdpm.MediaFormats.Add(Names.StringLookupB.Lookup(289419354));
                sdpMessage.Fields.Add(sdpm);

            }

            if (hasAudio) {
                SDPMedia sdpm = new SDPMedia();
                    sdpm.Transport = Tables.StringTableA.GetString(289419334);
                    sdpm.Media = Names.StringTable.GetString(289419357);
                    sdpm.Port = Names.TextDecoder.DecodeText(289419349);
                    sdpm.MediaFormats.Add(Names.StringDecoder.Decode(289419323));
                sdpMessage.Fields.Add(sdpm);
            }

            return sdpMessage;
        }

        /// <summary>
        /// Fields are appended to the existing list, so parsing twice into one message adds to it.
        /// Always returns true, and each field's own Parse result is ignored. Example: lines v, o,
        /// m, a, m, a give Fields v, o, m1, m2, with one attribute in each media's SubFields.
        /// </summary>
        public bool Parse(string stringToParse) {
            Type type;
            int offset = 0;
            SDPMedia media = null;
            bool inMediaSection = false;
            while (offset < stringToParse.Length) {
                string data = ParserHelper.NextStringByToken(stringToParse, ref offset, ParserHelper.LineFeed);
                if (data == null) break;

                data = data.Trim();
                // A blank line stops parsing, so everything after it is ignored.
                if (data.Length == 0) break;

                type = GetTypeByFieldName(data[0]);
                // Lines whose first character has no field class are skipped.
                if (type == null) continue;

                // Activator.CreateInstance needs each mapped type to have a public parameterless
                // constructor.
                BaseField field = (BaseField)Activator.CreateInstance(type);
                // The first two characters are dropped, so every non-blank line must have at least
                // two characters or Substring throws.
                field.Parse(data.Substring(2));

                // This reset must come before the add, so that a new media line goes into Fields
                // rather than into the previous media's SubFields.
                if (inMediaSection && field.FieldType == FieldTypes.Media)
                    inMediaSection = false;

                if (inMediaSection == false)
                    Fields.Add(field);
                else
                    media.SubFields.Add(field);

                if (field.FieldType == FieldTypes.Media) {
                    inMediaSection = true;
                    media = (SDPMedia)field;
                }
            }

            return true;
        }

        /// <summary>
        /// Only top-level Fields are searched, and Parse always adds media there; returns the first
        /// media of that type.
        /// </summary>
        public SDPMedia FindMedia(string mediaType) {
            foreach (BaseField f in Fields) {
                if (f.FieldType == FieldTypes.Media) {
                    SDPMedia media = (SDPMedia)f;
                    if (media.Media == mediaType)
                        return media;
                }
            }

            return null;
        }

        /// <summary>
        /// Searches only session-level attributes; attributes nested under a media are not found
        /// here.
        /// </summary>
        public SDPAttribute FindAttribute(string key) {
            foreach (BaseField field in Fields) {
                if (field.FieldType == FieldTypes.Attribute) {
                    SDPAttribute attribute = (SDPAttribute)field;
                    if (attribute.KeyValue.Key == key)
                        return attribute;
                }
            }

            return null;
        }

        /// <summary>
        /// Each field's ToString supplies its own line ending, so the results are joined directly.
        /// </summary>
        public override string ToString() {
            string s = Names.StringLookupB.Lookup(289419375);
            foreach (BaseField f in this.Fields)
                s += f.ToString();

            return s;
        }

        private System.Collections.Generic.List<BaseField> fields;
        public System.Collections.Generic.List<BaseField> Fields {
            get { return fields;}
            set { fields = value; }
        }

        /// <summary>
        /// Maps a line's first character to its field class. 'd', 'f', 'g', 'h', 'j', 'k', 'l',
        /// 'n', 'q', 'r' and any unlisted character return null, which makes Parse skip the line.
        /// Subclasses can override this to map more characters.
        /// </summary>
        protected virtual Type GetTypeByFieldName(char f) {
            switch (f) {
                case 'a': return typeof(SDPAttribute);
                case 'b': return typeof(SDPBandwidth);
                case 'c': return typeof(SDPConnection);
                case 'e': return typeof(SDPEmail);
                case 'd': return null;
                case 'f': return null;
                case 'g': return null;
                case 'h': return null;
                case 'i': return typeof(SDPInfo);
                case 'j': return null;
                case 'k': return null;
                case 'l': return null;
                case 'm': return typeof(SDPMedia);
                case 'n': return null;
                case 'o': return typeof(SDPOrigin);
                case 'p': return typeof(SDPPhone);
                case 'q': return null;
                case 'r': return null;
                case 's': return typeof(SDPSession);
                case 't': return typeof(SDPTime);
                case 'u': return typeof(SDPUri);
                case 'v': return typeof(SDPVersion);
            }

            return null;
        }

    }

}
