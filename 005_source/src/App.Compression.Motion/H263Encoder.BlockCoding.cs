/*
 * Quantizes, dequantizes and run-length emits 8x8 coefficient blocks, and measures or rebuilds 8x8
 * and 16x16 pixel blocks on strided byte planes. A block is 64 consecutive entries of a short
 * array starting at an offset. The quantize methods rewrite a block in place and report its
 * nonzero count. The dequantize methods and the scan emitters take a count argument that they
 * treat as that number of nonzero coefficients. They count it down so they can stop at the last
 * nonzero entry and, when emitting, flag that entry as last. The pixel helpers form residuals,
 * SAD, squared error and mean absolute deviation, and AddResidualBlock writes residuals back into
 * the picture.
 */
namespace App.Compression.Motion
{
    sealed partial class H263Encoder : H263Codec.MotionCompensator
    {
        /// <summary>
        /// Quantizes one block in place and counts the nonzero levels. inter picks the path and
        /// must be 0 or 1, because the clamp loop below starts at offset + 1 - inter.
        /// </summary>
        void EncodeBlockCoefficients(short[] block, int offset, int quantizer, ref int nonZeroCount, int inter, int skipClamp)
        {
            nonZeroCount = 0;
            int divisor = 2 * quantizer;
            // Intra path: the first coefficient is divided by 8 and the rest by 2*quantizer, both
            // truncating toward zero. With quantizer 4, an AC of 7 becomes 0 and -9 becomes -1.
            if (inter == 0)
            {
                block[offset] = (short)(block[offset] / 8);
                if (block[offset] != 0)
                {
                    nonZeroCount = nonZeroCount + 1;
                }
                for (int index = offset + 1; index < offset + 64; index++)
                {
                    if (block[index] == 0)
                    {
                        continue;
                    }
                    block[index] = (short)(block[index] / divisor);
                    if (block[index] != 0)
                    {
                        nonZeroCount = nonZeroCount + 1;
                    }
                }
            }
            else
            {
                // Inter path: quantizer is added to the magnitude before dividing by 2*quantizer.
                // With quantizer 4, 5 gives (5+4)/8 = 1, 3 gives 7/8 = 0, and -5 gives -9/8 = -1.
                for (int index = offset; index < offset + 64; index++)
                {
                    if (block[index] == 0)
                    {
                        continue;
                    }
                    if (block[index] > 0)
                    {
                        block[index] = (short)((block[index] + quantizer) / divisor);
                    }
                    else
                    {
                        block[index] = (short)((block[index] - quantizer) / divisor);
                    }
                    if (block[index] != 0)
                    {
                        nonZeroCount = nonZeroCount + 1;
                    }
                }
            }

            // There is nothing to bound when every level quantized to zero or when the caller
            // disables clamping.
            if (nonZeroCount == 0 || skipClamp != 0)
            {
                return;
            }

            // remaining counts down the nonzero levels, so bounding stops right after the last one
            // instead of scanning all 64.
            int remaining = nonZeroCount;
            if (inter == 0)
            {
                // The intra DC is bounded to 1..254, so a DC at or below 0 becomes 1 and still
                // uses up one of remaining.
                block[offset] = (short)base.Minimum(Maximum(block[offset], 1), 254);
                if (block[offset] != 0)
                {
                    remaining--;
                    if (remaining == 0)
                    {
                        return;
                    }
                }
            }
            // An intra block continues from its first AC entry and an inter block starts at
            // offset. Levels are bounded to -127..127, and a nonzero level stays nonzero after
            // bounding, which keeps the countdown in step.
            for (int index = offset + 1 - inter; index < offset + 64; index++)
            {
                block[index] = (short)base.Minimum(Maximum(block[index], -127), 127);
                if (block[index] != 0)
                {
                    remaining--;
                    if (remaining == 0)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Every one of the 64 entries, including the first, is divided by 2*quantizer with no
        /// rounding offset. For example, quantizer 5 turns -23 into -2. Bounding to -127..127
        /// happens in the same pass, per nonzero level.
        /// </summary>
        void QuantizeCoefficients(short[] block, int offset, int quantizer, ref int nonZeroCount, int skipClamp)
        {
            nonZeroCount = 0;
            int divisor = 2 * quantizer;
            for (int index = offset; index < offset + 64; index++)
            {
                if (block[index] == 0)
                {
                    continue;
                }
                block[index] = (short)(block[index] / divisor);
                if (block[index] == 0)
                {
                    continue;
                }
                nonZeroCount = nonZeroCount + 1;
                if (skipClamp == 0)
                {
                    block[index] = (short)base.Minimum(Maximum(block[index], -127), 127);
                }
            }
        }

        /// <summary>
        /// Dequantizes in place, breaking at the count-th nonzero entry; if count is 0 on entry it
        /// goes negative and the whole block is scanned. remaining keeps the original count for the
        /// clamp pass.
        /// </summary>
        void ReconstructResidual(short[] block, int offset, int count, int quantizer, int inter, int skipClamp)
        {
            int remaining = count;
            if (inter != 0)
            {
                // Inter levels become level * 2 * quantizer with no odd offset, and the first
                // entry is included. For example, quantizer 3 and level -2 give -12.
                for (int index = offset; index < offset + 64; index++)
                {
                    if (block[index] == 0)
                    {
                        continue;
                    }
                    count--;
                    block[index] = (short)(quantizer * 2 * block[index]);
                    if (count == 0)
                    {
                        break;
                    }
                }
            }
            else if ((quantizer & 1) != 1)
            {
                // Intra with an even quantizer leaves the entry at offset alone. A positive L
                // becomes q(2L+1)-1 and a negative L becomes q(2L-1)+1, so quantizer 4 maps 2 to
                // 19 and -2 to -19.
                for (int index = offset + 1; index < offset + 64; index++)
                {
                    // A stored 255 is dequantized as 128, the reverse of EmitSymbol writing 128 as
                    // 255.
                    if (block[index] == 255)
                    {
                        block[index] = 128;
                    }
                    if (block[index] == 0)
                    {
                        continue;
                    }
                    count--;
                    if (block[index] <= 0)
                    {
                        block[index] = (short)(quantizer * (2 * block[index] - 1) + 1);
                    }
                    else
                    {
                        block[index] = (short)(quantizer * (2 * block[index] + 1) - 1);
                    }
                    if (count == 0)
                    {
                        break;
                    }
                }
            }
            else
            {
                // With an odd quantizer no ±1 is applied, because q(2L+1) is already odd. For
                // example, quantizer 3 maps 2 to 15 and -1 to -9.
                for (int index = offset + 1; index < offset + 64; index++)
                {
                    if (block[index] == 0)
                    {
                        continue;
                    }
                    count--;
                    if (block[index] == 255)
                    {
                        block[index] = 128;
                    }
                    if (block[index] <= 0)
                    {
                        block[index] = (short)(quantizer * (2 * block[index] - 1));
                    }
                    else
                    {
                        block[index] = (short)(quantizer * (2 * block[index] + 1));
                    }
                    if (count == 0)
                    {
                        break;
                    }
                }
            }

            // Only intra blocks with clamping enabled are bounded to -2048..2047.
            if (skipClamp != 0 || inter != 0)
            {
                return;
            }

            // This pass starts at offset, so a nonzero first entry also uses up one of remaining.
            for (int index = offset; index < offset + 64; index++)
            {
                if (block[index] == 0)
                {
                    continue;
                }
                remaining--;
                block[index] = (short)base.Minimum(Maximum(block[index], -2048), 2047);
                if (remaining == 0)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Uses the same even/odd quantizer reconstruction as the intra path of
        /// ReconstructResidual, but it starts at the first entry, makes no 255 substitution and
        /// clamps whatever the block type.
        /// </summary>
        void DequantizeLevels(short[] block, int offset, int count, int quantizer, int skipClamp)
        {
            int remaining = count;
            if ((quantizer & 1) != 1)
            {
                for (int index = offset; index < offset + 64; index++)
                {
                    if (block[index] == 0)
                    {
                        continue;
                    }
                    count--;
                    if (block[index] <= 0)
                    {
                        block[index] = (short)(quantizer * (2 * block[index] - 1) + 1);
                    }
                    else
                    {
                        block[index] = (short)(quantizer * (2 * block[index] + 1) - 1);
                    }
                    if (count == 0)
                    {
                        break;
                    }
                }
            }
            else
            {
                for (int index = offset; index < offset + 64; index++)
                {
                    if (block[index] == 0)
                    {
                        continue;
                    }
                    count--;
                    if (block[index] <= 0)
                    {
                        block[index] = (short)(quantizer * (2 * block[index] - 1));
                    }
                    else
                    {
                        block[index] = (short)(quantizer * (2 * block[index] + 1));
                    }
                    if (count == 0)
                    {
                        break;
                    }
                }
            }

            if (skipClamp != 0)
            {
                return;
            }

            // Bounds the dequantized values to -2048..2047 and stops after the original number of
            // nonzero entries.
            for (int index = offset; index < offset + 64; index++)
            {
                if (block[index] == 0)
                {
                    continue;
                }
                remaining--;
                block[index] = (short)base.Minimum(Maximum(block[index], -2048), 2047);
                if (remaining == 0)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Writes value as an 8-bit field, mapping 0 to 1 and 128 to 255 so those two codes never
        /// appear; it always returns 0.
        /// </summary>
        short EmitSymbol(short value)
        {
            if (value == 0)
            {
                value = 1;
            }
            if (value == 128)
            {
                value = 255;
            }
            BitStream.PutBits(value, 8);
            return 0;
        }

        /// <summary>
        /// Emits a block as run/level/last symbols in scan order. run counts the zeros since the
        /// previous nonzero, and last is set on the coefficient that brings remaining to zero.
        /// remaining must equal the nonzero count over the scanned range, or no symbol is flagged
        /// last.
        /// </summary>
        void SearchBestCandidate(short[] block, int offset, int remaining, int inter, int tableFlag, int scanMode)
        {
            int run = 0;
            int last = 0;
            // altScan is the default, LevelOne picks secondaryOffsets and LevelTwo picks
            // inverseZigzag. Each maps a scan index to a row-major position; for example, altScan
            // index 2 gives position 8, which is row 1, column 0.
            int[] scan = altScan;
            if (scanMode == LevelOne)
            {
                scan = secondaryOffsets;
            }
            else if (scanMode == LevelTwo)
            {
                scan = inverseZigzag;
            }

            // An intra block starts at scan index 1, so its first coefficient is not part of this
            // run-length stream; an inter block starts at 0.
            for (int index = 1 - inter; index < 64; index++)
            {
                int position = offset + scan[index];
                if (block[position] == 0)
                {
                    run++;
                    continue;
                }
                remaining--;
                if (remaining == 0)
                {
                    last = 1;
                }
                if (inter != 0)
                {
                    coder.EncodeInterCoefficient(run, block[position], last, BitStream, tableFlag);
                }
                else
                {
                    coder.EncodeCoefficient(run, block[position], last, BitStream, tableFlag);
                }
                if (last == 1)
                {
                    return;
                }
                // run restarts only after a nonzero level has been emitted, so it counts only the
                // zeros directly before each level.
                run = 0;
            }
        }

        /// <summary>
        /// Works like SearchBestCandidate, but always from scan index 0 and always through
        /// EncodeCoefficient, so the first coefficient is run-length coded too.
        /// </summary>
        void EvaluateCandidates(short[] block, int offset, int remaining, int tableFlag, int scanMode)
        {
            int run = 0;
            int last = 0;
            int[] scan = altScan;
            if (scanMode == LevelOne)
            {
                scan = secondaryOffsets;
            }
            else if (scanMode == LevelTwo)
            {
                scan = inverseZigzag;
            }

            for (int index = 0; index < 64; index++)
            {
                int position = offset + scan[index];
                if (block[position] == 0)
                {
                    run++;
                    continue;
                }
                remaining--;
                if (remaining == 0)
                {
                    last = 1;
                }
                coder.EncodeCoefficient(run, block[position], last, BitStream, tableFlag);
                if (last == 1)
                {
                    return;
                }
                run = 0;
            }
        }

        /// <summary>
        /// Adds an 8x8 residual to the picture in place and bounds each result to 1..255, not
        /// 0..255. For example, 3 + (-10) becomes 1 and 250 + 20 becomes 255.
        /// </summary>
        void AddResidualBlock(short[] residual, int residualOffset, int residualStride, byte[] picture, int pictureOffset, int pictureStride)
        {
            int source = residualOffset;
            int target = pictureOffset;
            for (int row = 0; row < 8; row++)
            {
                for (int column = 0; column < 8; column++)
                {
                    int value = picture[target + column] + residual[source + column];
                    value = Maximum(base.Minimum(value, 255), 1);
                    picture[target + column] = (byte)value;
                }
                source += residualStride;
                target += pictureStride;
            }
        }

        /// <summary>
        /// Stores current minus reference into residual and sums the absolute values. Each
        /// difference lies in -255..255, so sad is at most 64 * 255 = 16320.
        /// </summary>
        void ComputeSad(byte[] current, int currentOffset, int currentStride, byte[] reference, int referenceOffset, int referenceStride, short[] residual, int residualOffset, int residualStride, ref int sad)
        {
            sad = 0;
            int currentIndex = currentOffset;
            int referenceIndex = referenceOffset;
            int residualIndex = residualOffset;
            for (int row = 0; row < 8; row++)
            {
                for (int column = 0; column < 8; column++)
                {
                    residual[residualIndex + column] = (short)(current[currentIndex + column] - reference[referenceIndex + column]);
                    sad = sad + (residual[residualIndex + column] >= 0 ? residual[residualIndex + column] : -residual[residualIndex + column]);
                }
                currentIndex += currentStride;
                referenceIndex += referenceStride;
                residualIndex += residualStride;
            }
        }

        /// <summary>
        /// Sums squared reference-minus-current differences over 16x16 pixels, with the rows ending
        /// when currentIndex reaches currentOffset + 16 * currentStride. The maximum of 256 * 255²
        /// = 16,646,400 fits in an int.
        /// </summary>
        void ComputeSquaredError(byte[] current, int currentOffset, int currentStride, byte[] reference, int referenceOffset, int referenceStride, ref int error)
        {
            error = 0;
            int end = currentOffset + 16 * currentStride;
            int referenceIndex = referenceOffset;
            for (int currentIndex = currentOffset; currentIndex < end; currentIndex += currentStride)
            {
                for (int column = 0; column < 16; column++)
                {
                    int difference = reference[referenceIndex + column] - current[currentIndex + column];
                    error = error + difference * difference;
                }
                referenceIndex += referenceStride;
            }
        }

        /// <summary>
        /// This is the 8x8 counterpart of ComputeSquaredError. The result comes back only through
        /// error, and the return value is always 0.
        /// </summary>
        int SquaredError8(byte[] current, int currentOffset, int currentStride, byte[] reference, int referenceOffset, int referenceStride, ref int error)
        {
            error = 0;
            int currentIndex = currentOffset;
            int referenceIndex = referenceOffset;
            for (int row = 0; row < 8; row++)
            {
                for (int column = 0; column < 8; column++)
                {
                    int difference = reference[referenceIndex + column] - current[currentIndex + column];
                    error = error + difference * difference;
                }
                currentIndex += currentStride;
                referenceIndex += referenceStride;
            }
            return 0;
        }

        void ComputeMeanAbsoluteDeviation(byte[] picture, int offset, int stride, ref int deviation)
        {
            int mean = 0;
            deviation = 0;
            int rowStart = offset;
            for (int row = 0; row < 16; row++)
            {
                for (int column = 0; column < 16; column++)
                {
                    mean += picture[rowStart + column];
                }
                rowStart += stride;
            }
            // Adding 128 before dividing by 256 rounds the mean to nearest: a sum of 32,200 gives
            // 32,328 / 256 = 126 instead of the truncated 125.
            mean += 128;
            mean /= 256;

            // The second pass sums |pixel - mean| over the same 256 pixels.
            rowStart = offset;
            for (int row = 0; row < 16; row++)
            {
                for (int column = 0; column < 16; column++)
                {
                    int difference = picture[rowStart + column] - mean;
                    deviation = deviation + (difference >= 0 ? difference : -difference);
                }
                rowStart += stride;
            }
        }
    }
}
