namespace Containers
{
    internal struct SignedRangeHelper
    {
        public static int ClampToBits(int value, bool isSigned, int bits)
        {
            int limit = 1 << bits + 4;

            if (value < -limit)
            {
                return -limit;
            }

            if (value >= limit)
            {
                return limit - 1;
            }

            return value;
        }
    }
}
