/*
 * Returns stored strings by numeric id and holds only static state. GetString turns the id into a
 * slot by XOR with a fixed constant and returns that slot's cached string if there is one.
 * Otherwise it decodes the slot's characters against an eight-character key and caches the result.
 * The static constructor sets up the key and a 45-slot cache before any lookup runs.
 */
namespace Text.Tables
{
    internal sealed class BoxWriter
    {
        private static readonly char[] key;

        private static readonly string[] cache;

        internal static string GetString(int id)
        {
            // Callers pass 289419375 ^ slot; a slot outside 0..44 throws IndexOutOfRangeException.
            int index = id ^ 289419375;
            string cached = cache[index];
            if (cached != null)
            {
                return cached;
            }
            // A slot with no case yields null, and encoded.Length then throws
            // NullReferenceException.
            string encoded = index switch
            {
                0 => "\u07da\u3f4a\u1042", 
                1 => "", 
                3 => "\u2e07", 
                7 => "\u3f33\u1051\u1ca4\u191c\u2e55\u048a\u3693\u07cd\u3f15\u105c\u1cbb\u1959\u2e44\u04c5\u3694\u07c7\u3f1c\u1056\u1cb3\u1910\u2e42\u04c4\u3685\u0781\u3f1e\u105a\u1cb3\u1916\u2e43\u04cf\u36d1\u07c4\u3f08\u104d\u1cbf\u190b", 
                8 => "\u07e8\u3f14\u1049\u1cb1\u1915\u2e4e\u04ce\u36d1\u07cc\u3f1b\u105c\u1ca2\u1916\u2e45\u04c6\u369e\u07c2\u3f11\u101f\u1ca4\u1900\u2e57\u04cf", 
                15 => "\u3f70", 
                18 => "\u04e7\u3694\u07c5\u3f13\u105e\u1cf0\u1931\u2e46\u04c4\u3695\u07cd\u3f1f\u104d", 
                28 => "\u1949", 
                39 => "\u3f57", 
                43 => "\u2e73\u04c3\u369c\u07c4\u3f33\u1051\u1cb3\u190b\u2e42\u04c7\u3694\u07cf\u3f0e\u101f\u1cbd\u190c\u2e54\u04de\u36d1\u07c3\u3f1f\u101f\u1cb1\u190d\u2e07\u04c6\u3694\u07c0\u3f09\u104b\u1cf0\u1948", 
                44 => "\u1930\u2e77\u04c3\u3692\u07c5\u3f13\u104c\u1ca4\u1959\u2e4a\u04df\u3682\u07d5\u3f5a\u105d\u1cb5\u1959\u2e46\u048a\u369c\u07d4\u3f16\u104b\u1cb9\u1909\u2e4b\u04cf\u36d1\u07ce\u3f1c\u101f\u1c80\u1929\u2e4e\u04c9\u3695\u07c8\u3f09\u104b", 
                _ => null, 
            };
            int length = encoded.Length;
            char[] decoded = new char[length];
            char[] keyChars = key;
            int keyLength = keyChars.Length;
            for (int i = 0; i < length; i++)
            {
                // The key position starts from id, not from the slot. For slot 7, id mod 8 is 0,
                // so character i uses key[i % 8].
                decoded[i] = (char)(encoded[i] ^ keyChars[(i + id) % keyLength]);
            }
            string result = (cache[index] = new string(decoded));
            return result;
        }

        static BoxWriter()
        {
            key = new char[8] { '㽺', 'ဿ', '᳐', '\u1979', '⸧', 'Ҫ', '㛱', 'ޡ' };
            cache = new string[45];
        }
    }
}
