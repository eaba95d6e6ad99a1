/*
 * Converts μ-law encoded bytes into 16-bit linear PCM samples by decoding byte values once into a
 * static lookup table in the static constructor; the public overloads then only index that table,
 * returning shorts or byte pairs.
 */
namespace SELRELIA.DRAMEREL.VNPMedia
{
    public static class MuLawDecoder
    {
        static short[] muLawToPcmMap;

        static MuLawDecoder()
        {
            muLawToPcmMap = new short[256];

            for (byte i = 0; i < 255; i++)
                muLawToPcmMap[i] = decode(i);
        }

        private static short decode(byte mulaw)
        {
            // μ-law bytes are stored bit-inverted, so complementing first exposes the sign bit,
            // 3-bit exponent and 4-bit mantissa.
            mulaw = (byte)~mulaw;

            int sign = mulaw & 0x80;
            int exponent = (mulaw & 0x70) >> 4;
            int data = mulaw & 0x0f;

            // Adds the implicit leading bit and a half step, shifts by the exponent, then removes
            // the 0x84 bias; e.g. input 0x00 inverts to sign set, exponent 7, mantissa 15, giving
            // 63<<9 = 32256, minus 132 = 32124, returned as -32124.
            data |= 0x10;
            data <<= 1;
            data += 1;
            data <<= exponent + 2;
            data -= 0x84;

            return (short)(sign == 0 ? data : -data);
        }

        public static short MuLawDecode(byte mulaw)
        {
            return muLawToPcmMap[mulaw];
        }

        public static short[] MuLawDecode(byte[] data)
        {
            int len = data.Length;
            short[] decoded = new short[len];

            for (int i = 0; i < len; i++)
                decoded[i] = muLawToPcmMap[data[i]];

            return decoded;
        }

        public static void MuLawDecode(byte[] data, out short[] decoded)
        {
            int len = data.Length;
            decoded = new short[len];

            for (int i = 0; i < len; i++)
                decoded[i] = muLawToPcmMap[data[i]];
        }

        /// <summary>
        /// Each sample becomes two bytes, low byte first, so the output is twice the input length.
        /// </summary>
        public static void MuLawDecode(byte[] data, out byte[] decoded)
        {
            int len = data.Length;
            decoded = new byte[len * 2];

            for (int i = 0; i < len; i++)
            {
                decoded[2 * i] = (byte)(muLawToPcmMap[data[i]] & 0xFF);
                decoded[(2 * i) + 1] = (byte)(muLawToPcmMap[data[i]] >> 8);
            }
        }
    }
}
