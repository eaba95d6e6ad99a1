using System;
using System.Globalization;

namespace EvtaFen.Config.ExtensionMethods
{
    public static class StringExtensions
    {
        /// <summary>
        /// Hex string of a big-endian number ("0000AC44") to its little-endian byte order ("44AC0000").
        /// </summary>
        public static string ToLittleEndian(this string hex)
        {
            string result = "";
            for (int i = hex.Length - 2; i >= 0; i -= 2)
                result += hex.Substring(i, 2);
            return result.ToUpperInvariant();
        }

        /// <summary>
        /// Hex string ("1210") to its bytes.
        /// </summary>
        public static byte[] ToByteArray(this string hex)
        {
            byte[] result = new byte[hex.Length / 2];
            for (int i = 0; i < result.Length; i++)
                result[i] = Byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return result;
        }
    }
}
