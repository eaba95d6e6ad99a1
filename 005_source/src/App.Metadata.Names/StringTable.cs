/*
 * Returns strings by numeric id. It XORs the id with a fixed constant to get a table index, then
 * decodes the stored entry for that index by XORing each character with a repeating
 * eight-character key. Each result is cached in a 59-slot array indexed like the switch.
 */
namespace App.Metadata.Names
{
    internal sealed class StringTable
    {
        private static readonly char[] key;

        private static readonly string[] cache;

        /// <summary>
        /// Valid ids map to indexes 0 to 58. Any other id fails at the cache lookup with an index
        /// out of range before the switch is reached.
        /// </summary>
        internal static string GetString(int id)
        {
            int index = id ^ 289419375;
            string cached = cache[index];
            if (cached != null)
            {
                return cached;
            }
            string encoded = index switch
            {
                0 => "", 
                1 => "", 
                2 => "", 
                3 => "", 
                4 => "", 
                5 => "", 
                6 => "ဂ", 
                7 => "㼛ဂ", 
                8 => "ߚ㽊၂Ძ᥈⹚", 
                9 => "㚊ޑ㼇", 
                10 => "", 
                11 => "", 
                12 => "", 
                13 => "", 
                14 => "ၒᲠ᥍⸖", 
                15 => "㽚", 
                16 => "ޚ", 
                17 => "\u36d1\u07da\u3f4a\u1042", 
                18 => "", 
                19 => "", 
                20 => "", 
                21 => "", 
                22 => "၊Ტᤕ", 
                23 => "", 
                24 => "", 
                25 => "", 
                26 => "", 
                27 => "⹑Ӄ㚕߄㼕", 
                28 => "", 
                29 => "", 
                30 => "", 
                31 => "", 
                32 => "", 
                33 => "", 
                34 => "", 
                35 => "", 
                36 => "", 
                37 => "", 
                38 => "တ", 
                39 => "", 
                40 => "", 
                41 => "㚕߄", 
                42 => "", 
                43 => "", 
                44 => "", 
                45 => "", 
                46 => "", 
                47 => "", 
                48 => "", 
                49 => "㚃߀㼔ၘᲵ", 
                50 => "\u04cb\u3684\u07c5\u3f13\u1050", 
                51 => "", 
                52 => "", 
                53 => "", 
                54 => "\u107d\u1cb9\u190d\u2e75\u04cb\u3685\u07c4\u3f5a\u1052\u1ca5\u190a\u2e53\u048a\u3693\u07c4\u3f5a\u104f\u1cbf\u190a\u2e4e\u04de\u3698\u07d7\u3f1f", 
                55 => "\u3f2a\u106f\u1cb9\u191a\u2e54\u04cf\u3690\u07d3\u3f19\u1057\u1c98\u191c\u2e4e\u04cd\u3699\u07d5\u3f5a\u1052\u1ca5\u190a\u2e53\u048a\u3693\u07c4\u3f5a\u100e\u1cfe\u1957\u2e16\u049a\u36c3\u0792\u3f5a\u105e\u1cbe\u191d\u2e07\u04cb\u3685\u0781\u3f17\u1050\u1ca3\u190d\u2e07\u04e2\u3694\u07c8\u3f1d\u1057\u1ca4", 
                56 => "", 
                57 => "", 
                58 => "", 
                _ => null, 
            };
            int length = encoded.Length;
            char[] decoded = new char[length];
            char[] keyChars = key;
            int keyLength = keyChars.Length;
            for (int i = 0; i < length; i++)
            {
                // The key position is (i + id) % keyLength, offset by the full id rather than the
                // index. Every valid id equals a small index XOR a positive constant, so the id is
                // positive and the remainder is never negative.
                decoded[i] = (char)(encoded[i] ^ keyChars[(i + id) % keyLength]);
            }
            // The decoded string is stored before it is returned, so a later call for the same id
            // returns it from the cache without decoding again.
            string result = (cache[index] = new string(decoded));
            return result;
        }

        /// <summary>
        /// The static constructor fills the key and allocates the cache before GetString first
        /// runs. The cache length of 59 matches switch cases 0 to 58.
        /// </summary>
        static StringTable()
        {
            key = new char[8] { '㽺', 'ဿ', '᳐', '\u1979', '⸧', 'Ҫ', '㛱', 'ޡ' };
            cache = new string[59];
        }
    }
}
