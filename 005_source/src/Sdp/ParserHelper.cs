/*
 * Static string helpers shared by the field parsers. NextStringByToken cuts a string into pieces
 * through an offset the caller owns, and each field's Parse passes the same ref offset to
 * successive calls so each one resumes where the last stopped. FindKeyValue builds on it to pull
 * the value written after a key and '='. stripStringFromTerminationCharacters trims a line at its
 * first line ending, and the CarriageReturn, LineFeed and CarriageReturnLineFeed properties supply
 * those strings for both parsing and ToString output.
 */
using System;
using System.Linq;
using System.Text;
using Names = App.Metadata.Names;
using Tables = Text.Tables;

namespace EvtaFen.Protocols.Streaming {
    public class ParserHelper {

        public ParserHelper() {}

        /// <summary>
        /// Returns the text from offset up to the next occurrence of token and moves offset
        /// forward. Example: "a b" with token " " from offset 0 finds index 1, returns "a" and
        /// leaves offset at 2. Null input returns null. Empty input, or an offset already at or
        /// past the end, returns a table string and leaves offset unchanged.
        /// </summary>
        public static string NextStringByToken(string stringToSearch, ref int offset, string token) {
            if (stringToSearch == null)
                return null;
            if (stringToSearch.Length == 0)
                return Names.TextDecoder.DecodeText(289419373);
            if (offset >= stringToSearch.Length)
                return Tables.StringTableA.GetString(289419360);
            int idx = stringToSearch.IndexOf(token, offset);
            if (idx == -1) {
                // When no token is left, the rest of the string is the last piece and offset moves
                // to the end, which ends the callers' while (offset < Length) loops.
                string s = stringToSearch.Substring(offset, stringToSearch.Length - offset);
                offset = stringToSearch.Length;
                return s;
            }
            else {
                string s = stringToSearch.Substring(offset, idx - offset);
                // Offset moves one character past the start of the match, so only the first
                // character of a longer token is skipped.
                offset = idx + 1;
                return s;
            }
        }

        /// <summary>
        /// Looks for key from offset and, if the character right after it is '=', reads from just
        /// past '=' up to the next separator token. Example: a key of length 4 found at index 4
        /// puts offset at 8; if s[8] is '=', reading starts at 9.
        /// </summary>
        public static string FindKeyValue(string stringToSearch, ref int offset, string key) {
            if (stringToSearch == null)
                return Names.StringLookupB.Lookup(289419375);
            if (stringToSearch.Length == 0)
                return Tables.XorStringDecoderB.Decode(289419362);
            int idx = stringToSearch.IndexOf(key, offset);
            // The key must end before the last character, so that the read of
            // stringToSearch[offset] below stays in range.
            if (idx == -1 || (idx + key.Length) >= stringToSearch.Length)
                return Tables.StringTableA.GetString(289419360);
            offset = idx + key.Length;
            if (stringToSearch[offset] == '=') {
                offset = offset + 1;
                return NextStringByToken(stringToSearch, ref offset, Names.StringTable.GetString(289419391));
            }
            // The key is present but not followed by '='; offset is left just after the key.
            return Tables.BoxWriter.GetString(289419374);
        }

        public static string FindKeyValue(string stringToSearch, string key) {
            int offset = 0;
            return FindKeyValue(stringToSearch, ref offset, key);
        }

        /// <summary>
        /// Returns the text before the first CarriageReturn or LineFeed, whichever comes first, or
        /// the whole input when neither occurs. A null input throws from IndexOf.
        /// </summary>
        public static string stripStringFromTerminationCharacters(string stringToStrip) {
            int cr = stringToStrip.IndexOf(CarriageReturn);
            int lf = stringToStrip.IndexOf(LineFeed);
            int eol = (cr == -1) ? lf : ((lf == -1) ? cr : Math.Min(cr, lf));
            if (eol != -1)
                return stringToStrip.Substring(0, eol);
            return stringToStrip;
        }

        public static string CarriageReturnLineFeed {
            get {
                return CarriageReturn + LineFeed;
            }
        }

        public static string CarriageReturn {
            get {
                return Tables.XorStringDecoderA.Decode(289419385);
            }
        }

        public static string Space {
            get {
                return " ";
            }
        }

        public static char CarriageReturnChar {
            get {
                return System.Convert.ToChar("\r");
            }
        }

        public static string LineFeed {
            get {
                return Tables.BoxWriter.GetString(289419360);
            }
        }

        /// <summary>
        /// Returns true only for the newline character '\n'.
        /// </summary>
        public static bool isCarriageReturnLineFeed(char token) {
            return token == '\n';
        }

    }

}
