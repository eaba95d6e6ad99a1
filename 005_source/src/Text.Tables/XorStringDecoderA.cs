/*
 * Decodes stored strings by id and keeps each result in a static 45-slot cache. Later requests for
 * the same id return the cached string without decoding again.
 */
namespace Text.Tables
{
    internal sealed class XorStringDecoderA
    {
        private static readonly char[] key;

        private static readonly string[] cache;

        internal static string Decode(int id)
        {
            // Id 289419375 ^ 8 reaches slot 8; a result outside 0..44 throws
            // IndexOutOfRangeException.
            int index = id ^ 289419375;
            string cached = cache[index];
            if (cached != null)
            {
                return cached;
            }
            // Slots without a case give null, so decoding them throws NullReferenceException.
            string encoded = index switch
            {
                3 => "\u2e61\u04c5\u3683\u07c3\u3f13\u105b\u1cb4\u191c\u2e49\u048a\u3682\u07ce\u3f0f\u104d\u1cb3\u191c\u2e07\u04cc\u369e\u07d3\u3f17\u105e\u1ca4", 
                4 => "\u1934\u2e46\u04d8\u369a\u07c4\u3f08\u101f\u1cb2\u1910\u2e53\u048a\u369c\u07c8\u3f09\u104c\u1cb9\u1917\u2e40", 
                5 => "\u1c99\u1917\u2e51\u04cb\u369d\u07c8\u3f1e\u101f\u1ca2\u191c\u2e41\u04cf\u3683\u07c4\u3f14\u105c\u1cb5\u1959\u2e57\u04c3\u3692\u07d5\u3f0f\u104d\u1cb5\u1959\u2e54\u04cf\u369d\u07c4\u3f19\u104b\u1cb9\u1916\u2e49\u048a\u3697\u07cd\u3f1b\u1058\u1ca3", 
                6 => "\u1005", 
                7 => "\u3f41", 
                8 => "\u07da\u3f4a\u1042", 
                22 => "\u1032", 
                23 => "\u3f08\u104b\u1ca0\u1914\u2e46\u04da", 
                43 => "\u2e17", 
                44 => "\u1917\u2e57\u04de\u36cc\u0791\u3f57", 
                _ => null, 
            };
            int length = encoded.Length;
            char[] decoded = new char[length];
            char[] keyChars = key;
            int keyLength = keyChars.Length;
            for (int i = 0; i < length; i++)
            {
                // Each output char is the stored char ^ key[(i + id) % 8]. For slot 8, id mod 8 is
                // 7, so character 0 uses key[7].
                decoded[i] = (char)(encoded[i] ^ keyChars[(i + id) % keyLength]);
            }
            string result = (cache[index] = new string(decoded));
            return result;
        }

        static XorStringDecoderA()
        {
            // The cache needs a slot beyond the highest case, 44, because cache[index] is read
            // before anything else.
            key = new char[8] { '㽺', 'ဿ', '᳐', '\u1979', '⸧', 'Ҫ', '㛱', 'ޡ' };
            cache = new string[45];
        }
    }
}
