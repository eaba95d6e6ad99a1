/*
 * Small helpers for writing media headers convert times and durations to integer counts, set or
 * clear single bits, and measure UTF-8 byte lengths.
 */
using System;
using System.Text;

namespace Codec.Dsp
{
    internal static class FourCcUtil
    {
        private static readonly DateTime MacEpoch = new DateTime(1904, 1, 1);

        /// <summary>
        /// Seconds since 1904-01-01, as ISO media headers count time.
        /// </summary>
        public static ulong ToMacSeconds(DateTime time)
        {
            return (ulong)(time - MacEpoch).TotalSeconds;
        }

        public static ulong ToTimeUnits(TimeSpan duration, uint timeScale)
        {
            // The result is rounded to the nearest unit, so 1.5 s at timescale 600 gives 900.
            return (ulong)Math.Round(duration.TotalSeconds * timeScale);
        }

        public static void SetBit(ref byte value, int bit, bool set)
        {
            // Bits are numbered from the least significant; clearing bit 0 of 0x03 leaves 0x02.
            if (set)
                value |= (byte)(1 << bit);
            else
                value &= (byte)~(1 << bit);
        }

        public static int Utf8Length(string text)
        {
            return Encoding.UTF8.GetByteCount(text);
        }
    }
}
