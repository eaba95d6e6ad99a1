/*
 * Turns numeric ids into stored strings. The slot is the id XOR a fixed constant, and a cached
 * slot returns at once. Otherwise the slot's characters are XORed with a repeating eight-character
 * key offset by the id, and the string is cached in a 55-slot array.
 */
namespace Text.Tables
{
    internal sealed class XorStringDecoderC
    {
        private static readonly char[] key;

        private static readonly string[] cache;

        internal static string Decode(int id)
        {
            // Slots run from 0 to 54, and slot 10 is reached by id 289419375 ^ 10; an out-of-range
            // slot throws IndexOutOfRangeException.
            int index = id ^ 289419375;
            string cached = cache[index];
            if (cached != null)
            {
                return cached;
            }
            // Only ten slots have text; any other slot yields null and throws at encoded.Length.
            string encoded = index switch
            {
                7 => "\u3f37\u105e\u1cb3\u190b\u2e48\u04c8\u369d\u07ce\u3f19\u1054\u1cf0\u191d\u2e42\u04c9\u369e\u07c5\u3f1f\u101f\u1cb5\u190b\u2e55\u04c5\u3683", 
                8 => "\u07f1\u3f2e\u1066\u1c80\u193c\u2e07\u04c7\u3690\u07d3\u3f11\u105a\u1ca2\u1959\u2e45\u04c3\u3685\u0781\u3f17\u104a\u1ca3\u190d\u2e07\u04c8\u3694\u0781\u3f4b", 
                9 => "\u36a1\u07f5\u3f23\u106f\u1c95\u1959\u2e4a\u04cb\u3683\u07ca\u3f1f\u104d\u1cf0\u191b\u2e4e\u04de\u36d1\u07cc\u3f0f\u104c\u1ca4\u1959\u2e45\u04cf\u36d1\u0790", 
                10 => "\u048a\u36cc", 
                11 => "\u2e07", 
                45 => "\u1c99\u1937", 
                46 => "\u105c\u1cbf\u1917\u2e53\u04d8\u369e\u07cd", 
                47 => "\u3f0c\u1056\u1cb4\u191c\u2e48", 
                53 => "\u1c87\u1910\u2e43\u04de\u3699\u0781\u3f17\u104a\u1ca3\u190d\u2e07\u04c8\u3694\u0781\u3f4b\u1011\u1cfe\u1941\u2e16\u0493\u36c0", 
                54 => "\u106b\u1cb9\u1914\u2e42\u04f8\u3694\u07d2\u3f15\u1053\u1ca5\u190d\u2e4e\u04c5\u369f\u0781\u3f17\u104a\u1ca3\u190d\u2e07\u04c8\u3694\u0781\u3f1b\u104b\u1cf0\u1915\u2e42\u04cb\u3682\u07d5\u3f5a\u100e", 
                _ => null, 
            };
            int length = encoded.Length;
            char[] decoded = new char[length];
            char[] keyChars = key;
            int keyLength = keyChars.Length;
            for (int i = 0; i < length; i++)
            {
                // For slot 10, id mod 8 is 5, so character 0 uses key[5] and character 1 uses
                // key[6].
                decoded[i] = (char)(encoded[i] ^ keyChars[(i + id) % keyLength]);
            }
            string result = (cache[index] = new string(decoded));
            return result;
        }

        static XorStringDecoderC()
        {
            // All five tables shown use this same key. The cache size must exceed the highest case
            // slot, 54.
            key = new char[8] { '㽺', 'ဿ', '᳐', '\u1979', '⸧', 'Ҫ', '㛱', 'ޡ' };
            cache = new string[55];
        }
    }
}
