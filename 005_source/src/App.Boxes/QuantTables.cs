namespace App.Boxes
{
    /// <summary>
    /// Writes H.263 transform coefficients (TCOEF): each (LAST, RUN, LEVEL) event as its variable length code and
    /// sign, or as ESCAPE with LAST, RUN and an 8-bit LEVEL (with modified quantisation, Annex T, a LEVEL beyond
    /// ±127 as -128 followed by an 11-bit extended level); and reads them back (DecodeCoefficient).
    /// </summary>
    internal sealed class QuantTables
    {
        // Code and length, sign bit not counted, of each event in table order: LAST 0 then LAST 1, RUN ascending,
        // |LEVEL| ascending from 1. Table 16 (TCOEF):
        static readonly int[] TcoefCodes = {
            0x2,2, 0xf,4, 0x15,6, 0x17,7, 0x1f,8, 0x25,9, 0x24,9, 0x21,10, 0x20,10, 0x7,11, 0x6,11, 0x20,11,
            0x6,3, 0x14,6, 0x1e,8, 0xf,10, 0x21,11, 0x50,12, 0xe,4, 0x1d,8, 0xe,10, 0x51,12, 0xd,5, 0x23,9,
            0xd,10, 0xc,5, 0x22,9, 0x52,12, 0xb,5, 0xc,10, 0x53,12, 0x13,6, 0xb,10, 0x54,12, 0x12,6, 0xa,10,
            0x11,6, 0x9,10, 0x10,6, 0x8,10, 0x16,7, 0x55,12, 0x15,7, 0x14,7, 0x1c,8, 0x1b,8, 0x21,9, 0x20,9,
            0x1f,9, 0x1e,9, 0x1d,9, 0x1c,9, 0x1b,9, 0x1a,9, 0x22,11, 0x23,11, 0x56,12, 0x57,12, 0x7,4, 0x19,9,
            0x5,11, 0xf,6, 0x4,11, 0xe,6, 0xd,6, 0xc,6, 0x13,7, 0x12,7, 0x11,7, 0x10,7, 0x1a,8, 0x19,8,
            0x18,8, 0x17,8, 0x16,8, 0x15,8, 0x14,8, 0x13,8, 0x18,9, 0x17,9, 0x16,9, 0x15,9, 0x14,9, 0x13,9,
            0x12,9, 0x11,9, 0x7,10, 0x6,10, 0x5,10, 0x4,10, 0x24,11, 0x25,11, 0x26,11, 0x27,11, 0x58,12, 0x59,12,
            0x5a,12, 0x5b,12, 0x5c,12, 0x5d,12, 0x5e,12, 0x5f,12
        };
        // Highest |LEVEL| with a code, per RUN, for LAST 0 and LAST 1.
        static readonly int[][] TcoefLevels = {
            new int[] { 12, 6, 4, 3, 3, 3, 3, 2, 2, 2, 2, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 },
            new int[] { 3, 2, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1,
                1, 1, 1, 1, 1, 1, 1, 1, 1, 1 }
        };

        // Table I.2 (INTRA TCOEF of advanced INTRA coding, Annex I), same order:
        static readonly int[] IntraTcoefCodes = {
            0x2,2, 0x6,3, 0xe,4, 0xc,5, 0xd,5, 0x10,6, 0x11,6, 0x12,6, 0x16,7, 0x1b,8, 0x20,9, 0x21,9,
            0x1a,9, 0x1b,9, 0x1c,9, 0x1d,9, 0x1e,9, 0x1f,9, 0x23,11, 0x22,11, 0x57,12, 0x56,12, 0x55,12, 0x54,12,
            0x53,12, 0xf,4, 0x14,6, 0x14,7, 0x1e,8, 0xf,10, 0x21,11, 0x50,12, 0xb,5, 0x15,7, 0xe,10, 0x9,10,
            0x15,6, 0x1d,8, 0xd,10, 0x51,12, 0x13,6, 0x23,9, 0x7,11, 0x17,7, 0x22,9, 0x52,12, 0x1c,8, 0xc,10,
            0x1f,8, 0xb,10, 0x25,9, 0xa,10, 0x24,9, 0x6,11, 0x21,10, 0x20,10, 0x8,10, 0x20,11, 0x7,4, 0xc,6,
            0x10,7, 0x13,8, 0x11,9, 0x12,9, 0x4,10, 0x27,11, 0x26,11, 0x5f,12, 0xf,6, 0x13,9, 0x5,10, 0x25,11,
            0xe,6, 0x14,9, 0x24,11, 0xd,6, 0x6,10, 0x5e,12, 0x11,7, 0x7,10, 0x13,7, 0x5d,12, 0x12,7, 0x5c,12,
            0x14,8, 0x5b,12, 0x15,8, 0x1a,8, 0x19,8, 0x18,8, 0x17,8, 0x16,8, 0x19,9, 0x15,9, 0x16,9, 0x18,9,
            0x17,9, 0x4,11, 0x5,11, 0x58,12, 0x59,12, 0x5a,12
        };
        static readonly int[][] IntraTcoefLevels = {
            new int[] { 25, 7, 4, 4, 3, 3, 2, 2, 2, 2, 1, 1, 1, 1 },
            new int[] { 10, 4, 3, 3, 2, 2, 2, 2, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 }
        };

        const int EscapeCode = 3;
        const int EscapeLength = 7;

        /// <summary>
        /// Writes one event of an INTRA or INTER block with the TCOEF table.
        /// </summary>
        public void EncodeCoefficient(int run, int level, int last, App.Compression.Motion.BitReader stream, int modQuant)
        {
            Encode(TcoefCodes, TcoefLevels, run, level, last, stream, modQuant);
        }

        /// <summary>
        /// Writes one event of an advanced-INTRA block (Annex I), whose coefficients use the INTRA TCOEF table.
        /// </summary>
        public void EncodeInterCoefficient(int run, int level, int last, App.Compression.Motion.BitReader stream, int modQuant)
        {
            Encode(IntraTcoefCodes, IntraTcoefLevels, run, level, last, stream, modQuant);
        }

        static void Encode(int[] codes, int[][] levels, int run, int level, int last, App.Compression.Motion.BitReader stream, int modQuant)
        {
            int magnitude = level < 0 ? -level : level;
            int[] maxLevels = levels[last];
            if (run < maxLevels.Length && magnitude <= maxLevels[run])
            {
                int index = magnitude - 1;
                for (int l = 0; l < last; l++)
                {
                    index += Sum(levels[l], levels[l].Length);
                }
                index += Sum(maxLevels, run);
                stream.PutBits((codes[2 * index] << 1) | (level < 0 ? 1 : 0), codes[2 * index + 1] + 1);
                return;
            }

            stream.PutBits(EscapeCode, EscapeLength);
            stream.PutBits(last, 1);
            stream.PutBits(run, 6);
            if (modQuant != 0 && magnitude > 127)
            {
                stream.PutBits(0x80, 8);
                stream.PutBits(level & 31, 5);
                stream.PutBits((level >> 5) & 63, 6);
            }
            else
            {
                stream.PutBits(level & 255, 8);
            }
        }

        /// <summary>
        /// Reads one event with the TCOEF table (<paramref name="intraTable"/> 0) or the INTRA TCOEF table of
        /// Annex I (1). Returns false where no code matches or the escaped LEVEL is one H.263 does not allow.
        /// </summary>
        public bool DecodeCoefficient(App.Compression.Motion.BitReader stream, int intraTable, int modQuant, ref int run, ref int level, ref int last)
        {
            int[] lookup = intraTable != 0 ? IntraLookup : TcoefLookup;
            uint bits = stream.PeekBits(LookupBits);
            if ((bits >> (LookupBits - EscapeLength)) == EscapeCode)
            {
                stream.SkipBits(EscapeLength);
                last = (int)stream.GetBits(1);
                run = (int)stream.GetBits(6);
                level = (sbyte)stream.GetBits(8);
                if (level == -128 && modQuant != 0)
                {
                    int low = (int)stream.GetBits(5);
                    level = (((int)stream.GetBits(6) << 5) | low) << 21 >> 21;
                }
                return level != 0 && level != -128;
            }
            int entry = lookup[bits];
            if (entry < 0)
            {
                return false;
            }
            stream.SkipBits((entry & 15) + 1);
            int magnitude = (entry >> 4) & 63;
            run = (entry >> 10) & 63;
            last = entry >> 16;
            level = (bits >> (LookupBits - 1 - (entry & 15)) & 1) != 0 ? -magnitude : magnitude;
            return true;
        }

        const int LookupBits = 13; /* the longest code and its sign */
        static readonly int[] TcoefLookup = Lookup(TcoefCodes, TcoefLevels);
        static readonly int[] IntraLookup = Lookup(IntraTcoefCodes, IntraTcoefLevels);

        // Each code, with any bits after it, to its length | |LEVEL| << 4 | RUN << 10 | LAST << 16.
        static int[] Lookup(int[] codes, int[][] levels)
        {
            int[] lookup = new int[1 << LookupBits];
            for (int i = 0; i < lookup.Length; i++)
            {
                lookup[i] = -1;
            }
            int index = 0;
            for (int last = 0; last < 2; last++)
            {
                for (int run = 0; run < levels[last].Length; run++)
                {
                    for (int magnitude = 1; magnitude <= levels[last][run]; magnitude++, index++)
                    {
                        int length = codes[2 * index + 1];
                        int first = codes[2 * index] << (LookupBits - length);
                        for (int i = 0; i < 1 << (LookupBits - length); i++)
                        {
                            lookup[first + i] = length | magnitude << 4 | run << 10 | last << 16;
                        }
                    }
                }
            }
            return lookup;
        }

        static int Sum(int[] values, int count)
        {
            int sum = 0;
            for (int i = 0; i < count; i++)
            {
                sum += values[i];
            }
            return sum;
        }
    }
}
