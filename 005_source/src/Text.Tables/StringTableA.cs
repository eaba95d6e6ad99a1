/*
 * Serves stored strings by id from a 56-slot table. The id is XORed with a fixed constant to find
 * the slot, and a slot that was decoded before returns its cached string. Otherwise each stored
 * character is XORed with the eight-character key and the result is kept.
 */
namespace Text.Tables
{
    internal sealed class StringTableA
    {
        private static readonly char[] key;

        private static readonly string[] cache;

        internal static string GetString(int id)
        {
            // Valid ids are 289419375 ^ slot for slots 0..55; any other id throws
            // IndexOutOfRangeException.
            int index = id ^ 289419375;
            string cached = cache[index];
            if (cached != null)
            {
                return cached;
            }
            // Only slots that have a case decode; the rest give null and fail at encoded.Length.
            string encoded = index switch
            {
                3 => "\u2e74\u04c9\u3690\u07cd\u3f1b\u105d\u1cb9\u1915\u2e4e\u04de\u3688\u0781\u3f08\u105a\u1cb6\u191c\u2e55\u04cf\u369f\u07c2\u3f1f\u101f\u1cbd\u1918\u2e53\u04c9\u3699\u0781\u3f1c\u105e\u1cb9\u1915\u2e42\u04ce", 
                4 => "\u1929\u2e4e\u04d2\u3694\u07cd\u3f5a\u105e\u1ca3\u1909\u2e42\u04c9\u3685\u0781\u3f08\u105e\u1ca4\u1910\u2e48\u048a\u3686\u07c8\u3f1e\u104b\u1cb8\u1959\u2e4a\u04df\u3682\u07d5\u3f5a\u1051\u1cbf\u190d\u2e07\u04c8\u3694\u0781\u3f4a", 
                15 => "", 
                36 => "\u1959\u2e4a\u04dc\u36d9\u07da\u3f4a\u1042\u1cfc\u1902\u2e16\u04d7\u36d8", 
                41 => "\u36a3\u07f5\u3f2a\u1010\u1c91\u192f\u2e77", 
                45 => "\u1cf0", 
                53 => "\u1c87\u1910\u2e43\u04de\u3699\u0781\u3f17\u104a\u1ca3\u190d\u2e07\u04c8\u3694\u0781\u3f1f\u1049\u1cb5\u1917", 
                55 => "\u3f2a\u106f\u1cb9\u191a\u2e43\u04c3\u3682\u07d5\u3f5a\u1052\u1ca5\u190a\u2e53\u048a\u3693\u07c4\u3f5a\u105e\u1ca4\u1959\u2e4b\u04cf\u3690\u07d2\u3f0e\u101f\u1ce1", 
                _ => null, 
            };
            int length = encoded.Length;
            char[] decoded = new char[length];
            char[] keyChars = key;
            int keyLength = keyChars.Length;
            for (int i = 0; i < length; i++)
            {
                // The key is offset by id: for slot 3, id mod 8 is 4, so character 0 uses key[4].
                decoded[i] = (char)(encoded[i] ^ keyChars[(i + id) % keyLength]);
            }
            // Stored without locking, so two threads may decode one slot at once, both storing
            // equal strings.
            string result = (cache[index] = new string(decoded));
            return result;
        }

        static StringTableA()
        {
            key = new char[8] { '㽺', 'ဿ', '᳐', '\u1979', '⸧', 'Ҫ', '㛱', 'ޡ' };
            cache = new string[56];
        }
    }
}
