/*
 * Refines integer motion-search results into half-pel motion vectors and holds small block helpers
 * for the encoder. TraceEdges and TraceRegion both start from an integer position (x, y) whose
 * cost is already in bestCost. They score nearby candidates through SubBlockCost16 and write the
 * result into the caller's MotionVector in half-pel units: twice the integer position plus a step
 * of -1, 0 or 1. The other methods build six-bit masks, wrap vector components into a range, and
 * replicate plane edges outward into a border. The rest forward squared-error, residual, DCT and
 * block load/store work to other routines; the last four go through the encoder field.
 */
using H263Codec;
using Mp4.Boxes;
using MediaCodec.MotionCore;

namespace App.Compression.Motion
{
    internal sealed partial class H263Encoder : MotionCompensator
    {
        /// <summary>
        /// Tests all eight half-pel neighbours of (x, y) in a fixed order: up-left, up, up-right,
        /// left, right, down-left, down, down-right. It keeps the cheapest one that beats the
        /// incoming bestCost. Each reference offset points at the integer pixel above and/or left
        /// of the candidate, so up and up-right share an offset and differ only in the last
        /// argument. Diagonals pass LevelTwelve, vertical steps LevelFour and horizontal steps
        /// LevelEight. Bounds checks against minX/maxX/minY/maxY drop neighbours that lie outside
        /// the search window.
        /// </summary>
        private void TraceEdges(byte[] current, int currentOffset, byte[] reference, int referenceOffset, int stride, int minX, int maxX,
    int minY, int maxY, int x, int y, ref int bestCost, MotionVector vector, int threshold)
        {
            int cost = 0;
            int stepY = 0;
            int stepX = 0;
            // best starts at the caller's cost, so a neighbour is taken only if strictly cheaper;
            // with no winner both steps stay 0 and the vector is just the integer position
            // doubled.
            int best = bestCost;
            // The do/while(false) block runs exactly once and only exists so that break can skip
            // the remaining neighbours as soon as a cost reaches the threshold.
            do
            {
                if (x > minX && y > minY)
                {
                    this.SubBlockCost16(current, currentOffset, stride, reference, referenceOffset + (y - 1) * stride + x - 1, stride, ref cost, LevelTwelve);
                    if (cost < best)
                    {
                        stepY = -1;
                        stepX = -1;
                        best = cost;
                        if (best <= threshold)
                            break;
                    }
                }

                if (y > minY)
                {
                    this.SubBlockCost16(current, currentOffset, stride, reference, referenceOffset + (y - 1) * stride + x, stride, ref cost, LevelFour);
                    if (cost < best)
                    {
                        stepY = -1;
                        stepX = 0;
                        best = cost;
                        if (best <= threshold)
                            break;
                    }
                }

                if (x < maxX && y > minY)
                {
                    this.SubBlockCost16(current, currentOffset, stride, reference, referenceOffset + (y - 1) * stride + x, stride, ref cost, LevelTwelve);
                    if (cost < best)
                    {
                        stepY = -1;
                        stepX = 1;
                        best = cost;
                        if (best <= threshold)
                            break;
                    }
                }

                if (x > minX)
                {
                    this.SubBlockCost16(current, currentOffset, stride, reference, referenceOffset + y * stride + x - 1, stride, ref cost, LevelEight);
                    if (cost < best)
                    {
                        stepY = 0;
                        stepX = -1;
                        best = cost;
                        if (best <= threshold)
                            break;
                    }
                }

                if (x < maxX)
                {
                    this.SubBlockCost16(current, currentOffset, stride, reference, referenceOffset + y * stride + x, stride, ref cost, LevelEight);
                    if (cost < best)
                    {
                        stepY = 0;
                        stepX = 1;
                        best = cost;
                        if (best <= threshold)
                            break;
                    }
                }

                if (x > minX && y < maxY)
                {
                    this.SubBlockCost16(current, currentOffset, stride, reference, referenceOffset + y * stride + x - 1, stride, ref cost, LevelTwelve);
                    if (cost < best)
                    {
                        stepY = 1;
                        stepX = -1;
                        best = cost;
                        if (best <= threshold)
                            break;
                    }
                }

                if (y < maxY)
                {
                    this.SubBlockCost16(current, currentOffset, stride, reference, referenceOffset + y * stride + x, stride, ref cost, LevelFour);
                    if (cost < best)
                    {
                        stepY = 1;
                        stepX = 0;
                        best = cost;
                        if (best <= threshold)
                            break;
                    }
                }

                // The last neighbour needs no threshold check because the block ends right after
                // it anyway.
                if (x < maxX && y < maxY)
                {
                    this.SubBlockCost16(current, currentOffset, stride, reference, referenceOffset + y * stride + x, stride, ref cost, LevelTwelve);
                    if (cost < best)
                    {
                        stepY = 1;
                        stepX = 1;
                        best = cost;
                    }
                }
            }
            while (false);

            // Example: x = 3, y = -2 with up-left winning gives dx = 6 - 1 = 5 and dy = -4 - 1 =
            // -5.
            vector.dx = (short)((x << 1) + stepX);
            vector.dy = (short)((y << 1) + stepY);
            bestCost = best;
        }

        /// <summary>
        /// Predicts a single half-pel step from the costs of the four integer neighbours instead of
        /// testing all eight candidates. It pays for only one extra cost evaluation and keeps the
        /// integer vector if that evaluation is worse.
        /// </summary>
        private void TraceRegion(byte[] current, int currentOffset, byte[] reference, int referenceOffset, int stride, int minX, int maxX,
    int minY, int maxY, int x, int y, ref int bestCost, MotionVector vector, int[] costTable)
        {
            int above, below, left, right;
            int column, row;
            int stepX, stepY;
            // center keeps the integer-position cost because bestCost may be overwritten by the
            // half-pel evaluation below.
            int center = bestCost;
            int width = maxX - minX + 1;

            column = x;
            row = y - 1;
            if (column >= minX && column <= maxX && row >= minY && row <= maxY)
            {
                // costTable holds precomputed costs laid out row by row over the search window,
                // with -1 marking a position not yet scored. Such positions are scored here with
                // SadLimit into the local only, and the table is not updated.
                above = costTable[(row - minY) * width + column - minX];
                if (above == -1)
                    this.SubBlockCost16(current, currentOffset, stride, reference, referenceOffset + row * stride + column, stride, ref above, SadLimit);
            }
            else
                above = 1000000;

            column = x;
            row = y + 1;
            if (column >= minX && column <= maxX && row >= minY && row <= maxY)
            {
                below = costTable[(row - minY) * width + column - minX];
                if (below == -1)
                    this.SubBlockCost16(current, currentOffset, stride, reference, referenceOffset + row * stride + column, stride, ref below, SadLimit);
            }
            else
                below = 1000000;

            column = x - 1;
            row = y;
            if (column >= minX && column <= maxX && row >= minY && row <= maxY)
            {
                left = costTable[(row - minY) * width + column - minX];
                if (left == -1)
                    this.SubBlockCost16(current, currentOffset, stride, reference, referenceOffset + row * stride + column, stride, ref left, SadLimit);
            }
            else
                left = 1000000;

            column = x + 1;
            row = y;
            if (column >= minX && column <= maxX && row >= minY && row <= maxY)
            {
                right = costTable[(row - minY) * width + column - minX];
                if (right == -1)
                    this.SubBlockCost16(current, currentOffset, stride, reference, referenceOffset + row * stride + column, stride, ref right, SadLimit);
            }
            else
                right = 1000000;

            // Picks a horizontal step from the neighbour differences. Example with center 100:
            // left 110 and right 140 give 20 < 40, so -1. Left 120 and right 130 fail 40 < 30 but
            // pass 20 <= 60, so 0. Left 150 and right 105 fail both tests, so +1. An out-of-window
            // side costs 1000000 and so never wins.
            if (2 * (left - center) < right - center)
                stepX = -1;
            else if (left - center <= 2 * (right - center))
                stepX = 0;
            else
                stepX = 1;

            // Same rule vertically, with above playing the role of left and below the role of
            // right.
            if (2 * (above - center) < below - center)
                stepY = -1;
            else if (above - center <= 2 * (below - center))
                stepY = 0;
            else
                stepY = 1;

            vector.dx = (short)((x << 1) + stepX);
            vector.dy = (short)((y << 1) + stepY);
            // With no step the vector stays at the integer position and bestCost is left equal to
            // center.
            if (stepX == 0 && stepY == 0)
                return;

            // Scores the predicted half-pel vector, writing its cost straight into bestCost.
            this.SubBlockCost16(current, currentOffset, stride, reference, referenceOffset + base.ChromaBlockOffset(vector, stride), stride, ref bestCost, this.HalfPelIndex(vector));
            // Reverts to the integer vector and cost if the half-pel guess turned out worse.
            if (bestCost > center)
            {
                vector.dx = (short)(x << 1);
                vector.dy = (short)(y << 1);
                bestCost = center;
            }
        }
        /// <summary>
        /// Packs six threshold tests into bits 5..0 with values[0] in the highest bit. Example:
        /// only values[0] and values[5] above the threshold gives 0b100001 = 33; comparisons are
        /// strict, so equal values give 0 bits.
        /// </summary>
        private void ComputeMaskAbove(out int mask, int[] values, int threshold)
        {
            mask = 0;
            mask |= values[0] > threshold ? (1 << 5) : 0;
            mask |= values[1] > threshold ? (1 << 4) : 0;
            mask |= values[2] > threshold ? (1 << 3) : 0;
            mask |= values[3] > threshold ? (1 << 2) : 0;
            mask |= values[4] > threshold ? (1 << 1) : 0;
            mask |= values[5] > threshold ? (1 << 0) : 0;
        }
        /// <summary>
        /// Same packing with a threshold of 0; the incoming mask is discarded even though it is
        /// passed by ref.
        /// </summary>
        private void ComputeMaskPositive(ref int mask, int[] values)
        {
            mask = 0;
            mask |= values[0] > 0 ? (1 << 5) : 0;
            mask |= values[1] > 0 ? (1 << 4) : 0;
            mask |= values[2] > 0 ? (1 << 3) : 0;
            mask |= values[3] > 0 ? (1 << 2) : 0;
            mask |= values[4] > 0 ? (1 << 1) : 0;
            mask |= values[5] > 0 ? (1 << 0) : 0;
        }
        /// <summary>
        /// Wraps each vector component back into [-63, 63] when wide is non-zero, otherwise into
        /// [-32, 31], by adding or subtracting 64 once. Example (narrow): dx = 40 becomes -24 and
        /// dx = -33 becomes 31. A component more than 64 outside the range stays out of range.
        /// </summary>
        private void AdvanceStep(MotionVector vector, int wide)
        {
            int low, high;
            if (wide != 0)
            {
                low = -63;
                high = 63;
            }
            else
            {
                low = -32;
                high = 31;
            }

            if (vector.dx < low)
                vector.dx += 64;
            else if (vector.dx > high)
                vector.dx -= 64;

            if (vector.dy < low)
                vector.dy += 64;
            else if (vector.dy > high)
                vector.dy -= 64;
        }

        /// <summary>
        /// Returns the SquaredError8 result, which that routine accumulates into a local starting
        /// at 0.
        /// </summary>
        private int BlockSquaredError(byte[] current, int currentOffset, int currentStride, byte[] reference, int referenceOffset, int referenceStride)
        {
            int result = 0;
            this.SquaredError8(current, currentOffset, currentStride, reference, referenceOffset, referenceStride, ref result);
            return result;
        }
        /// <summary>
        /// Only reorders arguments: AddResidualBlock takes the residual block first and the target
        /// plane second.
        /// </summary>
        private void AddResidual(byte[] target, int targetOffset, int targetStride, short[] block, int blockOffset, int blockStride)
        {
            AddResidualBlock(block, blockOffset, blockStride, target, targetOffset, targetStride);
        }
        /// <summary>
        /// Returns the ComputeSquaredError result, accumulated into a local starting at 0.
        /// </summary>
        private int MacroblockSquaredError(byte[] current, int currentOffset, int currentStride, byte[] reference, int referenceOffset, int referenceStride)
        {
            int result = 0;
            this.ComputeSquaredError(current, currentOffset, currentStride, reference, referenceOffset, referenceStride, ref result);
            return result;
        }
        /// <summary>
        /// Replicates a plane's edge pixels outward: first each active row's leftmost and rightmost
        /// pixels sideways by border bytes, then whole padded rows up and down. Doing it in that
        /// order also fills the corners from the already widened top and bottom rows. The vertical
        /// pass ignores offset and treats row border, column 0 as the start of the padded top row.
        /// It therefore lines up with the horizontal pass only when offset equals border * stride +
        /// border.
        /// </summary>
        private void PadBorders(byte[] plane, int offset, int width, int height, int border, int stride)
        {
            int start, end, topSource, bottomSource, row, lineLength, step;
            byte leftValue, rightValue;
            start = offset;
            end = start + width - 1;
            // Widths 8 and 16 use fixed inner loops; steps 1..8 or 1..16 write positions start -
            // step and end + step.
            if (border == 8)
            {
                for (row = 0; row < height; row++)
                {
                    leftValue = plane[start];
                    rightValue = plane[end];
                    for (step = 1; step < 9; step++)
                    {
                        plane[start - step] = leftValue;
                        plane[end + step] = rightValue;
                    }
                    start += stride;
                    end += stride;
                }
            }
            else if (border == 16)
            {
                for (row = 0; row < height; row++)
                {
                    leftValue = plane[start];
                    rightValue = plane[end];
                    for (step = 1; step < 17; step++)
                    {
                        plane[start - step] = leftValue;
                        plane[end + step] = rightValue;
                    }
                    start += stride;
                    end += stride;
                }
            }
            else
            {
                // Any other border width goes through FillBytes, given the edge value, the first
                // index to write and border as the count.
                for (row = 0; row < height; row++)
                {
                    FillBytes(plane[start], plane, start - border, border);
                    FillBytes(plane[end], plane, end + 1, border);
                    start += stride;
                    end += stride;
                }
            }

            // Example: width 176, border 16 gives lineLength 208. Rows 0..15 copy row 16
            // (topSource), and the border rows just below the active area copy the last active row
            // (bottomSource).
            start = 0;
            topSource = border * stride;
            end = topSource + height * stride;
            bottomSource = end - stride;
            lineLength = width + 2 * border;
            for (row = 0; row < border; row++)
            {
                CopyBytes(plane, topSource, plane, start, lineLength);
                CopyBytes(plane, bottomSource, plane, end, lineLength);
                start += stride;
                end += stride;
            }

        }
        /// <summary>
        /// This wrapper and the three below forward to encoder and always return 0, so their result
        /// carries no status.
        /// </summary>
        private int ForwardDct(short[] block, int offset)
        {
            encoder.ForwardDctInPlace(block, offset);
            return 0;
        }

        private int LoadBlock(byte[] source, int sourceOffset, int stride, short[] block, int blockOffset)
        {
            encoder.LoadBlock(source, sourceOffset, stride, block, blockOffset);
            return 0;
        }

        private int InverseDct(short[] block, int offset)
        {
            encoder.InverseDctInPlace(block, offset);
            return 0;
        }

        private int StoreBlock(short[] block, int blockOffset, int stride, byte[] target, int targetOffset)
        {
            encoder.StoreBlock(block, blockOffset, stride, target, targetOffset);
            return 0;
        }
    }
}
