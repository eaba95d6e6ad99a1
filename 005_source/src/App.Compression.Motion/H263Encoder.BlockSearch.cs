/*
 * Runs motion search over a rectangular window of candidate positions, bounded by minX..maxX and
 * minY..maxY, scoring each candidate with the base class's block-cost helpers. ExpandFrontier
 * scans the whole window in raster order and then in square rings around the best point.
 * ReconstructPath instead walks step by step from a start point toward cheaper neighbours,
 * recording costs in a shared grid so that no position is scored twice in one walk. FindPath
 * refines an integer result to half-pel precision from the costs of its four neighbours. Each
 * search returns early once a cost is at or below its threshold, and results come back through ref
 * parameters.
 */
using H263Codec;
using MediaCodec.MotionCore;

namespace App.Compression.Motion
{
    internal sealed partial class H263Encoder : MotionCompensator
    {
        #region Private Methods

        /// <summary>
        /// Takes an integer match at (x, y), whose cost arrives in cost, and writes a half-pel
        /// vector into vector: each coordinate is doubled, then offset by -1, 0 or 1. cost changes
        /// only if the half-pel position is kept.
        /// </summary>
        private void FindPath(byte[] current, int currentOffset, byte[] reference, int referenceOffset, int stride, int minX, int maxX, int minY, int maxY, int x, int y, ref int cost, MotionVector vector, int[] costCache, int cacheOffset, int centerX, int centerY)
        {
            int column;
            int row;
            int halfX;
            int halfY;
            int baseCost;
            int upCost = 0;
            int downCost = 0;
            int leftCost = 0;
            int rightCost = 0;
            // The cache is a square of side 2 * MinOne + 1, centered on (centerX, centerY) and
            // starting at cacheOffset; for MinOne = 1 it holds 3 x 3 costs in rows of 3.
            int cacheWidth = (MinOne * 2) + 1;

            baseCost = cost;

            column = x;
            row = y - 1;
            if ((column < minX) || (column > maxX) || (row < minY) || (row > maxY))
            {
                // A neighbour outside the search window gets a very large cost, so it never wins
                // the comparisons below.
                upCost = 1000000;
            }
            else if ((column < centerX - MinOne) || (column > centerX + MinOne) || (row < centerY - MinOne) || (row > centerY + MinOne))
            {
                // Outside the cached square, the neighbour's cost is computed directly against the
                // reference at that position.
                this.SumAbsDiff8(current, currentOffset, stride, reference, referenceOffset + (row * stride) + column, stride, ref upCost);
            }
            else
            {
                // Inside the square the cost is read back instead: with MinOne = 1, x equal to
                // centerX and y equal to centerY, the up neighbour's index is cacheOffset + 0 * 3
                // + 1.
                upCost = costCache[cacheOffset + (row - centerY + MinOne) * cacheWidth + column - centerX + MinOne];
            }

            column = x;
            row = y + 1;
            if ((column < minX) || (column > maxX) || (row < minY) || (row > maxY))
            {
                downCost = 1000000;
            }
            else if ((column < centerX - MinOne) || (column > centerX + MinOne) || (row < centerY - MinOne) || (row > centerY + MinOne))
            {
                this.SumAbsDiff8(current, currentOffset, stride, reference, referenceOffset + (row * stride) + column, stride, ref downCost);
            }
            else
            {
                downCost = costCache[cacheOffset + (row - centerY + MinOne) * cacheWidth + column - centerX + MinOne];
            }

            column = x - 1;
            row = y;
            if ((column < minX) || (column > maxX) || (row < minY) || (row > maxY))
            {
                leftCost = 1000000;
            }
            else if ((column < centerX - MinOne) || (column > centerX + MinOne) || (row < centerY - MinOne) || (row > centerY + MinOne))
            {
                this.SumAbsDiff8(current, currentOffset, stride, reference, referenceOffset + (row * stride) + column, stride, ref leftCost);
            }
            else
            {
                leftCost = costCache[cacheOffset + (row - centerY + MinOne) * cacheWidth + column - centerX + MinOne];
            }

            column = x + 1;
            row = y;
            if ((column < minX) || (column > maxX) || (row < minY) || (row > maxY))
            {
                rightCost = 1000000;
            }
            else if ((column < centerX - MinOne) || (column > centerX + MinOne) || (row < centerY - MinOne) || (row > centerY + MinOne))
            {
                this.SumAbsDiff8(current, currentOffset, stride, reference, referenceOffset + (row * stride) + column, stride, ref rightCost);
            }
            else
            {
                rightCost = costCache[cacheOffset + (row - centerY + MinOne) * cacheWidth + column - centerX + MinOne];
            }

            // The half step goes toward a side only when that side is clearly cheaper. With base
            // 100, left 110 and right 130, 2 * 10 < 30, so halfX is -1; with left 120 and right
            // 130, neither test holds and halfX stays 0.
            if (2 * (leftCost - baseCost) < rightCost - baseCost)
            {
                halfX = -1;
            }
            else if (leftCost - baseCost > 2 * (rightCost - baseCost))
            {
                halfX = 1;
            }
            else
            {
                halfX = 0;
            }

            // The same rule picks the vertical half step, with up as the negative side.
            if (2 * (upCost - baseCost) < downCost - baseCost)
            {
                halfY = -1;
            }
            else if (upCost - baseCost > 2 * (downCost - baseCost))
            {
                halfY = 1;
            }
            else
            {
                halfY = 0;
            }

            // Vectors are in half-pel units, so integer position (3, -2) with halfX = 1 and halfY
            // = 0 becomes (7, -4).
            vector.dx = (short)((x << 1) + halfX);
            vector.dy = (short)((y << 1) + halfY);
            // When both half steps are 0, the integer vector and its incoming cost are kept
            // without another evaluation.
            if ((halfX != 0) || (halfY != 0))
            {
                // The interpolated candidate is scored with an index from HalfPelIndex, and the
                // result overwrites cost.
                this.SubBlockCost8(current, currentOffset, stride, reference, referenceOffset + base.ChromaBlockOffset(vector, stride), stride, ref cost, this.HalfPelIndex(vector));
                // If interpolation did not beat the integer cost, the vector and cost fall back to
                // the integer position.
                if (cost > baseCost)
                {
                    vector.dx = (short)(x << 1);
                    vector.dy = (short)(y << 1);
                    cost = baseCost;
                }
            }
        }

        /// <summary>
        /// Keeps only candidates strictly cheaper than the incoming cost, so if none is found, x, y
        /// and cost come back unchanged. Any candidate at or below threshold ends the search at
        /// once.
        /// </summary>
        private void ExpandFrontier(byte[] current, int currentOffset, byte[] reference, int referenceOffset, int stride, int minX, int maxX, int minY, int maxY, ref int x, ref int y, ref int cost, int threshold)
        {
            int sad;
            int best;
            int row;
            int column;
            int foundX;
            int foundY;
            int radius;

            sad = 0;
            foundX = x;
            foundY = y;
            best = cost;

            // referenceOffset tracks the start of the current candidate row, so it begins at row
            // minY and advances one stride per row.
            referenceOffset += minY * stride;
            for (row = minY; row <= maxY; row++, referenceOffset += stride)
            {
                for (column = minX; column <= maxX; column++)
                {
                    this.SubBlockCost16(current, currentOffset, stride, reference, referenceOffset + column, stride, ref sad, SadLimit);
                    if (sad >= best)
                    {
                        continue;
                    }

                    best = sad;
                    foundY = row;
                    foundX = column;
                    if (sad <= threshold)
                    {
                        cost = best;
                        x = foundX;
                        y = foundY;
                        return;
                    }
                }
            }

            // After the raster loop, row is maxY + 1 and the offset points at that row, so this
            // moves it onto the best point. With minY 0, maxY 3 and best at (2, 1), the change is
            // (1 - 4) * stride + 2.
            referenceOffset += (foundY - row) * stride + foundX;
            row = foundY;
            column = foundX;
            // The ring count is the largest distance from the best point to a window edge, so the
            // rings reach every edge. A window of 0..7 on both axes with best at (2, 5) gives
            // radius 5.
            radius = Maximum(Maximum(foundX - minX, maxX - foundX), Maximum(foundY - minY, maxY - foundY));
            for (int ring = 1; ring <= radius; ring++)
            {
                // Each ring starts at its own top-left corner, one step up and left of the
                // previous ring's start.
                row--;
                column--;
                referenceOffset -= stride + 1;
                // A ring of radius r has 8 * r cells, walked as 2 * r steps right, then down, then
                // left, then up, ending back at the corner. For r = 1 this visits the eight
                // neighbours of the best point.
                for (int step = 0; step < (ring << 3); step++)
                {
                    // Cells outside the window are not scored, but the walk still moves the
                    // position and offset, so the ring stays aligned.
                    if ((column >= minX) && (column <= maxX) && (row >= minY) && (row <= maxY))
                    {
                        this.SubBlockCost16(current, currentOffset, stride, reference, referenceOffset, stride, ref sad, SadLimit);
                        if (sad < best)
                        {
                            best = sad;
                            foundY = row;
                            foundX = column;
                            if (sad <= threshold)
                            {
                                cost = best;
                                x = foundX;
                                y = foundY;
                                return;
                            }
                        }
                    }

                    if (step < ring * 2)
                    {
                        column++;
                        referenceOffset++;
                    }
                    else if (step < ring * 4)
                    {
                        row++;
                        referenceOffset += stride;
                    }
                    else if (step < ring * 6)
                    {
                        column--;
                        referenceOffset--;
                    }
                    else
                    {
                        row--;
                        referenceOffset -= stride;
                    }
                }
            }

            // Reached when no candidate hit the threshold; the cheapest one found, or else the
            // incoming point, is returned.
            cost = best;
            x = foundX;
            y = foundY;
        }

        /// <summary>
        /// Each round scores the unvisited neighbours given by StepX/StepY indices 1 to 8 and moves
        /// to the cheapest if it beats the current best. The walk ends when no neighbour improves;
        /// then four SecondaryStep offsets are tried once.
        /// </summary>
        private void ReconstructPath(byte[] current, int currentOffset, byte[] reference, int referenceOffset, int stride, int minX, int maxX, int minY, int maxY, ref int x, ref int y, ref int cost, int[] costCache, int threshold)
        {
            int sad;
            int best;
            int centerX;
            int centerY;
            int width;
            int height;
            int column;
            int row;
            int step;
            int bestStep;

            sad = 0;
            centerX = x;
            centerY = y;
            best = cost;
            width = maxX - minX + 1;
            height = maxY - minY + 1;
            // The grid is reset to -1, meaning not yet scored, only when Direction is 0, over
            // width * height * 4 entries. Otherwise, costs already stored count as scored and are
            // skipped.
            if (Direction == 0)
            {
                base.FillInts(-1, costCache, 0, width * height * 4);
            }
            // Cells are indexed row-major relative to (minX, minY), in rows of width cells, and
            // the start point is marked with its known cost.
            costCache[((centerY - minY) * width) + centerX - minX] = best;

            while (true)
            {
                bestStep = 0;
                for (step = 1; step < 9; step++)
                {
                    column = centerX + StepX[step];
                    row = centerY + StepY[step];
                    if ((column < minX) || (column > maxX) || (row < minY) || (row > maxY))
                    {
                        continue;
                    }

                    // For a cell scored earlier in this call, skipping loses nothing: its cost was
                    // already compared against a best that has only fallen since.
                    if (costCache[((row - minY) * width) + column - minX] != -1)
                    {
                        continue;
                    }

                    this.SubBlockCost16(current, currentOffset, stride, reference, referenceOffset + (row * stride) + column, stride, ref sad, SadLimit);
                    // A cost at or below threshold is returned at once, without being stored in
                    // the grid.
                    if (sad <= threshold)
                    {
                        x = column;
                        y = row;
                        cost = sad;
                        return;
                    }

                    costCache[((row - minY) * width) + column - minX] = sad;
                    if (sad < best)
                    {
                        bestStep = step;
                        best = sad;
                    }
                }

                // Each move strictly lowers best, so the walk cannot cycle.
                if (bestStep == 0)
                {
                    break;
                }

                centerY += StepY[bestStep];
                centerX += StepX[bestStep];
            }

            // bestStep is 0 here, because the loop exits only that way. It becomes a secondary
            // index only if that offset is cheaper than best.
            for (step = 1; step <= 4; step++)
            {
                column = centerX + SecondaryStepX[step];
                row = centerY + SecondaryStepY[step];
                if ((column < minX) || (column > maxX) || (row < minY) || (row > maxY))
                {
                    continue;
                }

                if (costCache[((row - minY) * width) + column - minX] != -1)
                {
                    continue;
                }

                this.SubBlockCost16(current, currentOffset, stride, reference, referenceOffset + (row * stride) + column, stride, ref sad, SadLimit);
                if (sad <= threshold)
                {
                    x = column;
                    y = row;
                    cost = sad;
                    return;
                }

                costCache[((row - minY) * width) + column - minX] = sad;
                if (sad < best)
                {
                    bestStep = step;
                    best = sad;
                }
            }

            // Index 0 of SecondaryStepX and SecondaryStepY is used when none of the four secondary
            // offsets improved.
            x = centerX + SecondaryStepX[bestStep];
            y = centerY + SecondaryStepY[bestStep];
            cost = best;
        }

        #endregion Private Methods
    }
}
