using System;

namespace Codec.Dsp
{
    internal static class ArrayFactory
    {
        /// <summary>
        /// Sets array[from] up to, not including, array[to] to value.
        /// </summary>
        public static void Fill(sbyte[] array, int from, int to, sbyte value)
        {
            Array.Fill(array, value, from, to - from);
        }
    }
}
