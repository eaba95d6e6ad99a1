/*
 * Uses the same id-to-string scheme as StringLookupA, with the same eight-character key and XOR
 * constant but its own 64 literals and its own cache, so the same id can give different strings
 * from the two classes. The id is XORed with the constant to pick a slot, and the slot's literal
 * is XORed character by character with the key. The result is then cached for that slot.
 */
namespace App.Metadata.Names
{
    internal sealed class StringLookupB
  {
    private static readonly char[] Key;
    /// <summary>
    /// 64 slots for cases 0 through 63; each slot is filled on its first lookup.
    /// </summary>
    private static readonly string[] cache;
    /// <summary>
    /// An id that maps outside 0..63 fails on the cache read with IndexOutOfRangeException.
    /// </summary>
    internal static string Lookup(int id)
    {
      int index = id ^ 289419375;
      string str1;
      // Returns the stored instance, including a stored empty string.
      if ((str1 = StringLookupB.cache[index]) != null)
        return str1;
      string s;
      switch (index)
      {
        case 0:
          s = "";
          break;
        case 1:
          s = "㚡߭㼻ၦ";
          break;
        case 2:
          s = "";
          break;
        case 3:
          s = "";
          break;
        case 4:
          s = "";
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
          s = "ᤂ⸗ӗ";
          break;
        case 13:
          s = "";
          break;
        case 14:
          s = "ပ";
          break;
        case 15:
          s = "㼴ၰᲇ";
          break;
        case 16:
          s = "߳";
          break;
        case 17:
          s = "";
          break;
        case 18:
          s = "";
          break;
        case 19:
          s = "⸜";
          break;
        case 20:
          s = "";
          break;
        case 21:
          s = "";
          break;
        case 22:
          s = "ဓ";
          break;
        case 23:
          s = "㼾ၖᲦᤡ";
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
          s = "⹆ӟ㚕߈㼕";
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
          s = "⹁Ӈ㚅ߑ";
          break;
        case 36:
          s = "ᥖ";
          break;
        case 37:
          s = "Ძ᥉⹚Ҋ";
          break;
        case 38:
          s = "ဝ";
          break;
        case 39:
          s = "";
          break;
        case 40:
          s = "߈㼔";
          break;
        case 41:
          s = "";
          break;
        case 42:
          s = "";
          break;
        case 43:
          s = "⸊";
          break;
        case 44:
          s = "";
          break;
        case 45:
          s = "";
          break;
        case 46:
          s = "၈Ჹᤝ⹓ӂ";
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
          s = "⸗";
          break;
        case 52:
          s = "ᤰ\u2E77Ҟ";
          break;
        case 53:
          s = "ᳩ᥏";
          break;
        case 54:
          s = "ဟ";
          break;
        case 55:
          s = "";
          break;
        case 56:
          s = "";
          break;
        case 57:
          s = "";
          break;
        case 58:
          s = "";
          break;
        case 59:
          s = "";
          break;
        case 60:
          s = "";
          break;
        case 61:
          s = "\u1c98\u191c\u2e4e\u04cd\u3699\u07d5\u3f5a\u1052\u1ca5\u190a\u2e53\u048a\u3693\u07c4\u3f5a\u100e\u1cfe\u1957\u2e1f\u049b\u36c8\u0790";
          break;
        case 62:
          s = "\u106f\u1c80\u1910\u2e44\u04d9\u3694\u07c0\u3f08\u105c\u1cb8\u192e\u2e4e\u04ce\u3685\u07c9\u3f5a\u1052\u1ca5\u190a\u2e53\u048a\u3693\u07c4\u3f5a\u100e\u1cfe\u1957\u2e16\u049a\u36c3\u0792\u3f5a\u105e\u1cbe\u191d\u2e07\u04cb\u3685\u0781\u3f17\u1050\u1ca3\u190d\u2e07\u04fd\u3698\u07c5\u3f0e\u1057";
          break;
        case 63:
          s = "";
          break;
        // Not reached, since each index that gets past the cache read has its own case.
        default:
          s = (string) null;
          break;
      }
      string str2 = s;
      int length;
      char[] chArray = new char[length = str2.Length];
      char[] key = StringLookupB.Key;
      int num = key.Length;
      // The key is indexed by (position + id) % 8, so its phase depends on the raw id; with id % 8
      // equal to 2, positions 0 to 6 use Key[2] through Key[7] and then Key[0].
      for (int index1 = 0; index1 < length; ++index1)
        chArray[index1] = (char) (ushort) ((uint) str2[index1] ^ (uint) key[(index1 + id) % num]);
      string str3 = new string(chArray);
      // Storing before returning lets later calls with this id skip both the switch and the loop.
      StringLookupB.cache[index] = str3;
      return str3;
    }
    /// <summary>
    /// Fills the key and sizes the cache before any Lookup call; if cases are added, the array
    /// length must grow to cover them.
    /// </summary>
    static StringLookupB()
    {
      StringLookupB.Key = new char[8] { '㽺', 'ဿ', '᳐', '\u1979', '⸧', 'Ҫ', '㛱', 'ޡ' };
      StringLookupB.cache = new string[64];
    }
  }
}
