/*
 * DecodeText maps an integer id to a cached string. It XORs the id with a fixed constant to find
 * one of 67 slots, and the slot selects an encoded literal. Each character of that literal is
 * XORed with a cycled eight-character key, at a position that depends on the id. The static
 * constructor has set up the key and cache before any call. The first call for a slot decodes the
 * literal and stores it, and every later call returns that stored string.
 */
namespace App.Metadata.Names
{
    internal sealed class TextDecoder
    {
        /// <summary>
        /// Same eight characters as StringDecoder's key, indexed by (character index + id) modulo
        /// 8.
        /// </summary>
        private static readonly char[] key;

        /// <summary>
        /// Slots 0 to 66; null marks a slot not yet decoded, so a slot that decodes to an empty
        /// string is still a cache hit afterwards.
        /// </summary>
        private static readonly string[] cache;

        internal static string DecodeText(int id)
        {
            // Ids whose XOR with the constant falls outside 0 to 66 throw
            // IndexOutOfRangeException. For slot 0 the id equals the constant itself, 289419375.
            int index = id ^ 289419375;
            string cached = cache[index];
            if (cached != null)
            {
                return cached;
            }
            // Slots missing from this table give null, and the Length read below then throws
            // NullReferenceException.
            string encoded = index switch
            {
                0 => "\u07d2\u3f47\u1044\u1ce0\u1904\u2e5c\u049b\u368c", 
                2 => "", 
                5 => "\u1c9d\u1918\u2e44\u04d8\u369e\u07c3\u3f16\u1050\u1cb3\u1912\u2e07\u04ce\u3694\u07c2\u3f15\u105b\u1cb5\u1959\u2e42\u04d8\u3683\u07ce\u3f08", 
                6 => "\u107c\u1cbc\u1916\u2e44\u04c1\u36d1\u07c5\u3f13\u1049\u1cb9\u190a\u2e48\u04d8\u36d1\u07cc\u3f0f\u104c\u1ca4\u1959\u2e49\u04c5\u3685\u0781\u3f18\u105a\u1cf0\u1949", 
                7 => "\u3f41", 
                15 => "\u3f3f\u1069\u1c84\u1938", 
                17 => "\u36d1", 
                18 => "\u04c9\u36cc\u07da\u3f4a\u1042\u1cf0\u1902\u2e16\u04d7\u36d1\u07da\u3f48\u1042\u1cab\u194a\u2e5a", 
                19 => "\u2e6e\u04fa\u36c5", 
                20 => "\u1914\u2e1a\u04d1\u36c1\u07dc\u3f5a\u1044\u1ce1\u1904\u2e07\u04d1\u36c3\u07dc", 
                21 => "\u1cb5\u1944\u2e5c\u049a\u368c\u07da\u3f4b\u1042", 
                27 => "\u2e4e\u04d9\u369e\u07cc", 
                43 => "\u2e1d", 
                49 => "\u3693\u079c\u3f01\u100f\u1cad\u1943\u2e5c\u049b\u368c\u07da\u3f48\u1042", 
                52 => "\u1937\u2e66\u04e6\u36d1\u07d4\u3f14\u1056\u1ca4\u1959\u2e54\u04c3\u368b\u07c4\u3f5a\u1044\u1ce0\u1904", 
                56 => "\u0791\u3f54\u100f\u1cfe\u1949\u2e09\u049a", 
                57 => "\u36a3\u07f5\u3f2a\u1010\u1c91\u192f\u2e77", 
                58 => "\u049a", 
                61 => "\u1ca0\u1944\u2e5c\u049a\u368c\u07da\u3f4b\u1042", 
                62 => "\u1050\u1ced\u1902\u2e17\u04d7\u36d1\u07da\u3f4b\u1042\u1cf0\u1902\u2e15\u04d7\u36d1\u07da\u3f49\u1042\u1cf0\u1902\u2e13\u04d7\u36d1\u07da\u3f4f\u1042\u1cab\u194f\u2e5a", 
                65 => "\u36a2\u07c2\u3f1f\u1051\u1cb5\u193a\u2e4f\u04cb\u369f\u07c6\u3f1f\u106b\u1cb8\u190b\u2e42\u04d9\u3699\u07ce\u3f16\u105b\u1cf0\u1914\u2e52\u04d9\u3685\u0781\u3f18\u105a\u1cf0\u1949\u2e09\u0484\u36c0\u0791\u3f4a", 
                66 => "\u04c3\u36cc\u07da\u3f4a\u1042\u1cab\u1948\u2e5a", 
                _ => null, 
            };
            int length = encoded.Length;
            char[] decoded = new char[length];
            char[] keyChars = key;
            int keyLength = keyChars.Length;
            for (int i = 0; i < length; i++)
            {
                // For slot 0 the id 289419375 leaves 7 modulo 8, so character 0 uses key[7] and
                // character 1 wraps to key[0]. Because the offset comes from the id, two slots
                // with equal encoded text can decode differently.
                decoded[i] = (char)(encoded[i] ^ keyChars[(i + id) % keyLength]);
            }
            // Caching here makes repeated lookups for the same id skip the loop.
            string result = (cache[index] = new string(decoded));
            return result;
        }

        static TextDecoder()
        {
            key = new char[8] { '㽺', 'ဿ', '᳐', '\u1979', '⸧', 'Ҫ', '㛱', 'ޡ' };
            cache = new string[67];
        }
    }
}
