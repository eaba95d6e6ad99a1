/*
 * Turns a numeric id into a string: the id is XORed with a fixed constant to get a slot, the slot
 * picks an encoded literal from the switch, and each character of that literal is XORed with a
 * character of an eight-entry key. The static constructor sets the key and the 59-slot cache once.
 * Each result is stored in the cache, so later calls for the same id skip the switch and the loop.
 */
namespace App.Metadata.Names
{
    internal sealed class StringLookupA
    {
        /// <summary>
        /// Eight characters that are cycled over when undoing the per-character XOR.
        /// </summary>
        private static readonly char[] Key;
        /// <summary>
        /// One slot per switch case, 0 through 58; a null slot means that id has not been looked up
        /// yet.
        /// </summary>
        private static readonly string[] cache;
        /// <summary>
        /// Only ids whose XOR with the constant lands in 0..58 are usable; any other id gives a
        /// negative or too-large index, and the cache read throws IndexOutOfRangeException before
        /// the switch runs.
        /// </summary>
        internal static string Lookup(int id)
        {
            int index = id ^ 289419375;
            string str1;
            // A cached empty result is not null, so it also returns here instead of being rebuilt.
            if ((str1 = StringLookupA.cache[index]) != null)
                return str1;
            string s;
            switch (index)
            {
                case 0:
                    s = "";
                    break;
                case 1:
                    s = "";
                    break;
                case 2:
                    s = "";
                    break;
                case 3:
                    s = "";
                    break;
                case 4:
                    s = "᤺\u2E74ӯ㚠";
                    break;
                case 5:
                    s = "";
                    break;
                case 6:
                    s = "";
                    break;
                case 7:
                    s = "";
                    break;
                case 8:
                    s = "";
                    break;
                case 9:
                    s = "";
                    break;
                case 10:
                    s = "";
                    break;
                case 11:
                    s = "";
                    break;
                case 12:
                    s = "";
                    break;
                case 13:
                    s = "";
                    break;
                case 14:
                    s = "၌Ჳᤖ⹃";
                    break;
                case 15:
                    s = "";
                    break;
                case 16:
                    s = "";
                    break;
                case 17:
                    s = "㛑";
                    break;
                case 18:
                    s = "ӣ㚿";
                    break;
                case 19:
                    s = "";
                    break;
                case 20:
                    s = "ᤵ\u2E73Ӻ";
                    break;
                case 21:
                    s = "Ძ᥉⹚";
                    break;
                case 22:
                    s = "ဝ";
                    break;
                case 23:
                    s = "";
                    break;
                case 24:
                    s = "";
                    break;
                case 25:
                    s = "";
                    break;
                case 26:
                    s = "";
                    break;
                case 27:
                    s = "\u2E68ӡ";
                    break;
                case 28:
                    s = "";
                    break;
                case 29:
                    s = "";
                    break;
                case 30:
                    s = "";
                    break;
                case 31:
                    s = "";
                    break;
                case 32:
                    s = "";
                    break;
                case 33:
                    s = "";
                    break;
                case 34:
                    s = "";
                    break;
                case 35:
                    s = "⸋";
                    break;
                case 36:
                    s = "";
                    break;
                case 37:
                    s = "Ჾᤚ⹋Ӊ";
                    break;
                case 38:
                    s = "";
                    break;
                case 39:
                    s = "";
                    break;
                case 40:
                    s = "";
                    break;
                case 41:
                    s = "";
                    break;
                case 42:
                    s = "";
                    break;
                case 43:
                    s = "";
                    break;
                case 44:
                    s = "";
                    break;
                case 45:
                    s = "";
                    break;
                case 46:
                    s = "";
                    break;
                case 47:
                    s = "";
                    break;
                case 48:
                    s = "";
                    break;
                case 49:
                    s = "";
                    break;
                case 50:
                    s = "";
                    break;
                case 51:
                    s = "";
                    break;
                case 52:
                    s = "";
                    break;
                case 53:
                    s = "";
                    break;
                case 54:
                    s = "";
                    break;
                case 55:
                    s = "";
                    break;
                case 56:
                    s = "ߏ㼊။";
                    break;
                case 57:
                    s = "㚕߄";
                    break;
                case 58:
                    s = "";
                    break;
                // Not reached in practice, because every index that gets past the cache read
                // matches one of the cases above.
                default:
                    s = (string) null;
                    break;
            }
            string str2 = s;
            int length;
            // The output has exactly as many characters as the literal, so an empty literal yields
            // an empty string.
            char[] chArray = new char[length = str2.Length];
            char[] key = StringLookupA.Key;
            int num = key.Length;
            // The key position is (character index + id) % 8 and uses the raw id, not the slot; if
            // id % 8 were 6, characters 0, 1 and 2 would use Key[6], Key[7] and Key[0].
            for (int index1 = 0; index1 < length; ++index1)
                chArray[index1] = (char) (ushort) ((uint) str2[index1] ^ (uint) key[(index1 + id) % num]);
            string str3 = new string(chArray);
            // Storing after decoding means the XOR loop runs once per slot in single-threaded use,
            // and the same string instance is returned afterwards.
            StringLookupA.cache[index] = str3;
            return str3;
        }
        /// <summary>
        /// Runs before the first Lookup, so Key and cache are ready by then; the cache length must
        /// equal the highest case label plus one.
        /// </summary>
        static StringLookupA()
        {
            StringLookupA.Key = new char[8] { '㽺', 'ဿ', '᳐', '\u1979', '⸧', 'Ҫ', '㛱', 'ޡ' };
            StringLookupA.cache = new string[59];
        }
    }
}
