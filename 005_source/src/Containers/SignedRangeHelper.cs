/*
 * Limits an int to the range that fits in the given number of bits, signed or unsigned.
 */
namespace Containers
{
    internal struct SignedRangeHelper
    {
        public static int ClampToBits(int value, bool isSigned, int bits)
        {
            int limit = isSigned ? 1 << (bits - 1) : 1 << bits;
            int lower = isSigned ? -limit : 0;

            if (value < lower)
            {
                return lower;
            }

            // For example, value 300, unsigned, 8 bits: limit is 256, so the result is 255. With
            // signed 8 bits the range is -128 to 127.
            if (value >= limit)
            {
                return limit - 1;
            }

            return value;
        }
    }
}
