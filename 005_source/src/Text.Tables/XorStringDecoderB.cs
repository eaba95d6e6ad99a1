/*
 * Maps numeric ids to stored strings with a decode-once cache. Decode derives a slot from the id
 * with a fixed XOR and serves an already decoded slot from the 54-slot cache. Otherwise it XORs
 * the stored characters with an eight-character key whose starting position depends on the id,
 * then caches the new string.
 */
namespace Text.Tables
{
    internal sealed class XorStringDecoderB
    {
        private static readonly char[] key;

        private static readonly string[] cache;

        internal static string Decode(int id)
        {
            // For slot 20 the id is 289419375 ^ 20; an id whose slot falls below 0 or above 53
            // throws IndexOutOfRangeException.
            int index = id ^ 289419375;
            string cached = cache[index];
            if (cached != null)
            {
                return cached;
            }
            // A slot without a case, such as 0, gives null and makes encoded.Length throw
            // NullReferenceException.
            string encoded = index switch
            {
                4 => "\u192a\u2e44\u04cb\u369d\u07c0\u3f18\u1056\u1cbc\u1910\u2e53\u04d3\u36d1\u07d3\u3f1f\u1059\u1cb5\u190b\u2e42\u04c4\u3692\u07c4\u3f5a\u1052\u1cb1\u190d\u2e44\u04c2\u36d1\u07c7\u3f1b\u1056\u1cbc\u191c\u2e43", 
                5 => "\u1c82\u191c\u2e41\u04cf\u3683\u07c4\u3f14\u105c\u1cb5\u1959\u2e4b\u04cb\u3688\u07c4\u3f08\u101f\u1cbe\u190c\u2e4a\u04c8\u3694\u07d3\u3f5a\u1052\u1ca5\u190a\u2e53\u048a\u369f\u07ce\u3f0e\u101f\u1cb2\u191c\u2e07\u049a", 
                6 => "\u1072\u1cb1\u190b\u2e4c\u04cf\u3683\u0781\u3f18\u1056\u1ca4\u1959\u2e4a\u04c3\u3682\u07d2\u3f13\u1051\u1cb7", 
                7 => "\u3f41\u101f", 
                13 => "", 
                20 => "\u1902\u2e17\u04d7", 
                26 => "\u04cb\u3687\u07c2\u3f39", 
                27 => "\u2e46\u04dc\u3692\u0790", 
                43 => "\u2e17\u0484\u36c1\u078f\u3f4a\u1011\u1ce0", 
                44 => "\u1959", 
                51 => "\u2e6f\u04cf\u3698\u07c6\u3f12\u104b\u1cf0\u1914\u2e52\u04d9\u3685\u0781\u3f18\u105a\u1cf0\u191c\u2e51\u04cf\u369f", 
                52 => "\u1908\u2e52\u04cb\u369f\u07d5\u3f33\u106f\u1cb9\u191a\u2e07\u04c7\u3684\u07d2\u3f0e\u101f\u1cb2\u191c\u2e07\u049b\u36df\u078f\u3f49\u100e", 
                53 => "\u1ca1\u190c\u2e46\u04c4\u3685\u07f1\u3f2a\u1056\u1cb3\u1959\u2e4a\u04df\u3682\u07d5\u3f5a\u105d\u1cb5\u1959\u2e16\u0484\u36df\u0792\u3f4b", 
                _ => null, 
            };
            int length = encoded.Length;
            char[] decoded = new char[length];
            char[] keyChars = key;
            int keyLength = keyChars.Length;
            for (int i = 0; i < length; i++)
            {
                // The key index wraps every 8. For slot 20, id mod 8 is 3, so character 0 uses
                // key[3] and character 2 uses key[5].
                decoded[i] = (char)(encoded[i] ^ keyChars[(i + id) % keyLength]);
            }
            // Stored without locking, so concurrent first calls may each decode the slot, all
            // producing equal strings.
            string result = (cache[index] = new string(decoded));
            return result;
        }

        static XorStringDecoderB()
        {
            key = new char[8] { '㽺', 'ဿ', '᳐', '\u1979', '⸧', 'Ҫ', '㛱', 'ޡ' };
            cache = new string[54];
        }
    }
}
