/*
 * Decode maps an integer id to a cached string. The id is XORed with a fixed constant to get a
 * slot, and the slot picks an encoded literal. Each character of that literal is XORed with an
 * eight-character key, at a key position offset by the id. The runtime runs the static
 * constructor, which builds the key and the 97-slot cache, before Decode first runs. Each result
 * is kept in its slot, so later calls with the same id return the same instance.
 */
namespace App.Metadata.Names
{
    internal sealed class StringDecoder
    {
        /// <summary>
        /// Eight characters, cycled through by (character index + id) modulo 8.
        /// </summary>
        private static readonly char[] key;

        /// <summary>
        /// One slot per index 0 to 96; a null slot means that index has not been decoded yet.
        /// </summary>
        private static readonly string[] cache;

        internal static string Decode(int id)
        {
            // The id is not the slot itself: only ids whose XOR with this constant lands in 0 to
            // 96 index the cache, and any other id throws IndexOutOfRangeException. For slot 6 the
            // id is 289419369, because the constant ends in binary 111 and 111 XOR 110 is 001.
            int index = id ^ 289419375;
            string cached = cache[index];
            if (cached != null)
            {
                return cached;
            }
            // Only the listed slots have text; any other slot gives null here, and reading
            // encoded.Length then throws NullReferenceException.
            string encoded = index switch
            {
                6 => "\u1076\u1cbe\u190f\u2e46\u04c6\u3698\u07c5\u3f5a\u1069\u1c9c\u193a\u2e07\u04c9\u369e\u07c5\u3f1f", 
                7 => "\u3f29\u1050\u1ca2\u191c\u2e49\u04d9\u369e\u07cf\u3f5a\u105c\u1cbf\u191c\u2e41\u04cc\u3698\u07c2\u3f13\u105a\u1cbe\u190d\u2e07\u04ce\u3694\u07c2\u3f15\u105b\u1cb5\u1959\u2e42\u04d8\u3683\u07ce\u3f08", 
                8 => "\u07e8\u3f14\u104b\u1cb5\u190b\u2e07\u04c8\u369d\u07ce\u3f19\u1054\u1cf0\u191a\u2e48\u04cf\u3697\u07c7\u3f13\u105c\u1cb9\u191c\u2e49\u04de\u36d1\u07c5\u3f1f\u105c\u1cbf\u191d\u2e42\u048a\u3694\u07d3\u3f08\u1050\u1ca2", 
                9 => "\u36b4\u07cf\u3f12\u105e\u1cbe\u191a\u2e42\u04c7\u3694\u07cf\u3f0e\u101f\u1cbc\u1918\u2e5e\u04cf\u3683\u0781\u3f14\u104a\u1cbd\u191b\u2e42\u04d8\u36d1\u07cc\u3f0f\u104c\u1ca4\u1959\u2e49\u04c5\u3685\u0781\u3f18\u105a\u1cf0\u1949", 
                10 => "\u0497", 
                11 => "\u2e1d", 
                12 => "\u1902\u2e17\u04d7\u36cb\u07da\u3f4b\u1042", 
                13 => "\u1ced\u1902\u2e17\u04d7", 
                40 => "\u07da\u3f4a\u1042\u1cf0\u1952\u2e07\u04d1\u36c0\u07dc\u3f13", 
                43 => "\u2e07", 
                71 => "\u3f0e\u1046\u1ca0\u191c\u2e1a\u04d1\u36c1\u07dc\u3f5a\u104e\u1ca5\u1918\u2e49\u04de\u36cc\u07da\u3f4b\u1042", 
                72 => "\u07f1\u3f38\u1059\u1ca2\u1918\u2e4a\u04cf\u3682\u079c\u3f01\u100f\u1cad\u1959\u2e74\u04eb\u36b2\u079c\u3f01\u100e\u1cad\u1959\u2e72\u04e7\u36a7\u079c\u3f01\u100d\u1cad\u1959\u2e46\u04ce\u3687\u07f1\u3f08\u105a\u1cb4\u1944\u2e5c\u0499\u368c\u0781\u3f08\u105a\u1cb4\u192b\u2e42\u04d9\u36a4\u07d1\u3f47\u1044\u1ce4\u1904\u2e07\u04d8\u3694\u07d2\u3f1b\u1052\u1ca0\u1915\u2e42\u0497\u368a\u0794\u3f07", 
                82 => "\u04e3\u36a1\u0795", 
                83 => "\u2e0d", 
                84 => "\u1949", 
                90 => "\u04e3\u36a1\u07c8\u3f19\u105b\u1cb9\u190a\u2e53\u048a\u369c\u07d4\u3f09\u104b\u1cf0\u191b\u2e42\u048a\u3690\u07d5\u3f5a\u1053\u1cb5\u1918\u2e54\u04de\u36d1\u0790", 
                96 => "\u07e7\u3f36\u1069", 
                _ => null, 
            };
            int length = encoded.Length;
            char[] decoded = new char[length];
            char[] keyChars = key;
            int keyLength = keyChars.Length;
            for (int i = 0; i < length; i++)
            {
                // The key position uses the raw id, not the slot. For slot 6 (id 289419369, which
                // leaves 1 modulo 8), character 0 uses key[1], character 6 uses key[7] and
                // character 7 wraps to key[0].
                decoded[i] = (char)(encoded[i] ^ keyChars[(i + id) % keyLength]);
            }
            // Stored before returning, so the next call for this id takes the early return above.
            string result = (cache[index] = new string(decoded));
            return result;
        }

        /// <summary>
        /// Both decoders use these same eight key characters and the same id constant; only the
        /// slot count and the table differ.
        /// </summary>
        static StringDecoder()
        {
            key = new char[8] { '㽺', 'ဿ', '᳐', '\u1979', '⸧', 'Ҫ', '㛱', 'ޡ' };
            cache = new string[97];
        }
    }
}
