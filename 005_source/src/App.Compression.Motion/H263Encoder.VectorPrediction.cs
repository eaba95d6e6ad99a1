/*
 * Builds motion-vector predictors and search limits for a grid of macroblocks stored as a flat
 * array. In that array blockCount macroblocks make one row, so index - 1 is the left neighbour,
 * index - blockCount the one above and index - blockCount + 1 the one above-right.
 * PredictBlockMotion yields one predictor per macroblock. PredictSubBlockVectors gathers neighbour
 * vectors into candidates, and PredictMedianVectors turns candidates into predictors for entries 1
 * to 3 of a four-vector set. The two ComputeMvLimits overloads derive the search window from
 * QuantSettings.UMV together with blockCount and mbHeight. The small helpers compute six per-block
 * costs or reset vectors and intra flags.
 */
using H263Codec2;
using MediaCodec.MotionCore;

#pragma warning disable 109
namespace App.Compression.Motion
{
    internal sealed partial class H263Encoder : H263Codec.MotionCompensator
    {
        /// <summary>
        /// Reads neighbours from the macroblocks field and writes one predictor into predicted.
        /// With fourVectors nonzero the left macroblock contributes its mv[1] and the above ones
        /// their mv[2]; otherwise mv[0] is used throughout. A row equal to firstRow is treated as
        /// having nothing above, so rows before it are never read.
        /// </summary>
        private void PredictBlockMotion(int mbIndex, int firstRow, int row, int column, int fourVectors, MotionVector predicted)
        {
            // No neighbour is usable at the first column of the first row, so the predictor is
            // zero.
            if (row == firstRow && column == 0)
            {
                predicted.dx = predicted.dy = 0;
                return;
            }

            int leftBlock = fourVectors == 0 ? 0 : 1;
            int aboveBlock = fourVectors == 0 ? 0 : 2;
            int left = mbIndex - 1;
            int above = mbIndex - blockCount;
            int aboveRight = mbIndex - blockCount + 1;
            MotionVector a;
            MotionVector b;
            MotionVector f;

            // Reaching here with column 0 means the row is below firstRow. There is no left
            // neighbour, so 0 takes its place among the three inputs to MedianShort.
            if (column == 0)
            {
                b = macroblocks[above].mv[aboveBlock];
                f = macroblocks[aboveRight].mv[aboveBlock];
                predicted.dx = base.MedianShort(0, b.dx, f.dx);
                predicted.dy = base.MedianShort(0, b.dy, f.dy);
                return;
            }

            // In the first row only the left neighbour exists, and its vector is copied as it is
            // instead of going through MedianShort.
            if (row == firstRow)
            {
                a = macroblocks[left].mv[leftBlock];
                predicted.dx = a.dx;
                predicted.dy = a.dy;
                return;
            }

            // The last column has no above-right macroblock. mbIndex - blockCount + 1 would land
            // on the first macroblock of the current row, so 0 replaces it.
            if (column == blockCount - 1)
            {
                a = macroblocks[left].mv[leftBlock];
                b = macroblocks[above].mv[aboveBlock];
                predicted.dx = base.MedianShort(0, a.dx, b.dx);
                predicted.dy = base.MedianShort(0, a.dy, b.dy);
                return;
            }

            a = macroblocks[left].mv[leftBlock];
            b = macroblocks[above].mv[aboveBlock];
            f = macroblocks[aboveRight].mv[aboveBlock];
            predicted.dx = base.MedianShort(a.dx, b.dx, f.dx);
            predicted.dy = base.MedianShort(a.dy, b.dy, f.dy);
        }

        /// <summary>
        /// Fills candidates[1] to [3] from the blocks array passed in rather than from the
        /// macroblocks field, and leaves candidates[0] untouched. Entry 1 takes the above
        /// macroblock's mv[3], entry 2 the above-right's mv[2], and entry 3 the left's mv[3].
        /// </summary>
        private void PredictSubBlockVectors(Macroblock[] blocks, int index, int firstRow, int row, int column, MotionVector[] candidates)
        {
            // With no row above, entries 1 and 2 get the opposite extremes 32767 and -32767
            // instead of neighbour vectors.
            if (row == firstRow)
            {
                candidates[1].dx = 32767;
                candidates[1].dy = 32767;
                candidates[2].dx = -32767;
                candidates[2].dy = -32767;
            }
            else if (column == blockCount - 1)
            {
                int b = index - blockCount;
                candidates[1].dx = blocks[b].mv[3].dx;
                candidates[1].dy = blocks[b].mv[3].dy;
                // In the last column there is no above-right macroblock, so entry 2 is zeroed.
                candidates[2].dx = candidates[2].dy = 0;
            }
            else
            {
                int f = index - blockCount + 1;
                int b = index - blockCount;
                candidates[1].dx = blocks[b].mv[3].dx;
                candidates[1].dy = blocks[b].mv[3].dy;
                candidates[2].dx = blocks[f].mv[2].dx;
                candidates[2].dy = blocks[f].mv[2].dy;
            }

            // Column 0 has no left macroblock, so entry 3 falls back to zero below.
            if (column != 0)
            {
                int a = index - 1;
                candidates[3].dx = blocks[a].mv[3].dx;
                candidates[3].dy = blocks[a].mv[3].dy;
                return;
            }
            candidates[3].dx = candidates[3].dy = 0;
        }

        /// <summary>
        /// Produces predicted[1] to [3] and never writes predicted[0]. Entry 1 combines
        /// candidates[0] with the above and above-right macroblocks. Entry 2 combines the left
        /// macroblock's mv[3] with candidates[0] and [1]. Entry 3 uses only the three candidates,
        /// so it needs no edge checks.
        /// </summary>
        private void PredictMedianVectors(int mbIndex, int firstRow, int row, int column, MotionVector[] predicted, MotionVector[] candidates)
        {
            // In the first row predicted[1] is a plain copy of candidates[0], with no call to
            // MedianShort.
            if (row == firstRow)
            {
                predicted[1].dx = candidates[0].dx;
                predicted[1].dy = candidates[0].dy;
            }
            else
            {
                int b = mbIndex - blockCount;
                // At the last column 0 replaces the above-right macroblock's mv[2].
                if (column == blockCount - 1)
                {
                    predicted[1].dx = base.MedianShort(candidates[0].dx, macroblocks[b].mv[3].dx, 0);
                    predicted[1].dy = base.MedianShort(candidates[0].dy, macroblocks[b].mv[3].dy, 0);
                }
                else
                {
                    int f = mbIndex - blockCount + 1;
                    predicted[1].dx = base.MedianShort(candidates[0].dx, macroblocks[b].mv[3].dx, macroblocks[f].mv[2].dx);
                    predicted[1].dy = base.MedianShort(candidates[0].dy, macroblocks[b].mv[3].dy, macroblocks[f].mv[2].dy);
                }
            }

            if (column == 0)
            {
                predicted[2].dx = base.MedianShort(0, candidates[0].dx, candidates[1].dx);
                predicted[2].dy = base.MedianShort(0, candidates[0].dy, candidates[1].dy);
            }
            else
            {
                int a = mbIndex - 1;
                predicted[2].dx = base.MedianShort(macroblocks[a].mv[3].dx, candidates[0].dx, candidates[1].dx);
                predicted[2].dy = base.MedianShort(macroblocks[a].mv[3].dy, candidates[0].dy, candidates[1].dy);
            }

            predicted[3].dx = base.MedianShort(candidates[2].dx, candidates[0].dx, candidates[1].dx);
            predicted[3].dy = base.MedianShort(candidates[2].dy, candidates[0].dy, candidates[1].dy);
        }

        /// <summary>
        /// Puts a new MotionVector into each of the first count slots; later slots keep their
        /// contents, and a count above vectors.Length throws.
        /// </summary>
        private void AllocateVectors(MotionVector[] vectors, int count)
        {
            for (int i = 0; i < count; i++)
            {
                vectors[i] = new MotionVector();
            }
        }

        /// <summary>
        /// Sets the search window for one macroblock from QuantSettings.UMV, measuring edge
        /// distances in steps of 16 from mbColumn and mbRow against blockCount and mbHeight. This
        /// overload writes minY and maxY only when UMV is 1. For 0, 2 and any other value it sets
        /// only the x limits, and the other overload covers y for 0, 2 and 3.
        /// </summary>
        private void ComputeMvLimits(ref int minX, ref int maxX, ref int minY, ref int maxY, int mbRow, int mbColumn, MotionVector vector, int range)
        {
            // Mode 0 allows -16 to 15, except that with AdvPred 0 a side facing the picture edge
            // shrinks to 0. The bitwise OR is nonzero if either the distance or AdvPred is:
            // mbColumn 0 with AdvPred 0 gives minX 0, while mbColumn 3 gives -16.
            if (QuantSettings.UMV == 0)
            {
                minX = (mbColumn | QuantSettings.AdvPred) != 0 ? -16 : 0;
                maxX = (blockCount - mbColumn - 1 | QuantSettings.AdvPred) != 0 ? 15 : 0;
                return;
            }

            // Each limit is capped by the distance to the picture edge and by a bound derived from
            // dx or dy. The shift applies after the subtraction, so dx 10 gives minX -min(edge,
            // 11) and maxX min(edge, 20). At dx 32 the general case gives 0 and 31, the same as
            // the dx > 32 branch.
            if (QuantSettings.UMV == 1)
            {
                if (vector.dx <= -32)
                {
                    minX = -base.Minimum(mbColumn * 16 + 16, 31);
                    maxX = 0;
                }
                else if (vector.dx > 32)
                {
                    minX = 0;
                    maxX = base.Minimum((blockCount - mbColumn - 1) * 16 + 15, 31);
                }
                else
                {
                    minX = -base.Minimum(mbColumn * 16 + 16, 32 - vector.dx >> 1);
                    maxX = base.Minimum((blockCount - mbColumn - 1) * 16 + 15, vector.dx + 31 >> 1);
                }

                if (vector.dy <= -32)
                {
                    minY = -base.Minimum(mbRow * 16 + 16, 31);
                    maxY = 0;
                }
                else if (vector.dy > 32)
                {
                    minY = 0;
                    maxY = base.Minimum((mbHeight - mbRow - 1) * 16 + 15, 31);
                }
                else
                {
                    minY = -base.Minimum(mbRow * 16 + 16, 32 - vector.dy >> 1);
                    maxY = base.Minimum((mbHeight - mbRow - 1) * 16 + 15, vector.dy + 31 >> 1);
                }
                return;
            }

            // Mode 2 bounds each side by range, using range - 1 on the positive side. With range
            // 16 at column 0, minX is -15 because the edge term 0 * 16 + 15 is smaller.
            if (QuantSettings.UMV == 2)
            {
                minX = -base.Minimum(mbColumn * 16 + 15, range);
                maxX = base.Minimum((blockCount - mbColumn - 1) * 16 + 15, range - 1);
                return;
            }

            // Any other mode lets the window reach 15 beyond the picture edge on each side, for
            // example minX -15 at column 0.
            minX = -(mbColumn * 16 + 15);
            maxX = (blockCount - mbColumn - 1) * 16 + 15;
        }

        /// <summary>
        /// Y-only counterpart of the modes above. For UMV 1, or any value other than 0, 2 and 3, it
        /// returns without writing minY or maxY, so the caller's values stay in place.
        /// </summary>
        private void ComputeMvLimits(ref int minY, ref int maxY, int mbRow, MotionVector vector, int range)
        {
            if (QuantSettings.UMV == 0)
            {
                minY = (mbRow | QuantSettings.AdvPred) != 0 ? -16 : 0;
                maxY = (mbHeight - mbRow - 1 | QuantSettings.AdvPred) != 0 ? 15 : 0;
                return;
            }

            if (QuantSettings.UMV == 2)
            {
                minY = -base.Minimum(mbRow * 16 + 15, range);
                maxY = base.Minimum((mbHeight - mbRow - 1) * 16 + 15, range - 1);
                return;
            }

            if (QuantSettings.UMV == 3)
            {
                minY = -(mbRow * 16 + 15);
                maxY = (mbHeight - mbRow - 1) * 16 + 15;
            }
        }

        /// <summary>
        /// Calls SumAbsDiff8 for six 8x8 blocks. The four luma quadrants sit at offsets 0, 8, 8
        /// rows, and 8 rows plus 8 from the luma bases and use lumaStride. The Cb and Cr blocks use
        /// chromaStride. Each result goes through costs[i] by reference, so costs needs six
        /// entries.
        /// </summary>
        private void PredictMacroblock(byte[][] targetBlocks, int lumaOffset, int cbOffset, int crOffset, byte[][] sourceBlocks, int sourceLumaOffset, int sourceCbOffset, int sourceCrOffset, int[] costs)
        {
            this.SumAbsDiff8(sourceBlocks[0], sourceLumaOffset, lumaStride, targetBlocks[0], lumaOffset, lumaStride, ref costs[0]);
            this.SumAbsDiff8(sourceBlocks[1], sourceLumaOffset + 8, lumaStride, targetBlocks[1], lumaOffset + 8, lumaStride, ref costs[1]);
            this.SumAbsDiff8(sourceBlocks[2], sourceLumaOffset + 8 * lumaStride, lumaStride, targetBlocks[2], lumaOffset + 8 * lumaStride, lumaStride, ref costs[2]);
            this.SumAbsDiff8(sourceBlocks[3], sourceLumaOffset + 8 * lumaStride + 8, lumaStride, targetBlocks[3], lumaOffset + 8 * lumaStride + 8, lumaStride, ref costs[3]);
            this.SumAbsDiff8(sourceBlocks[4], sourceCbOffset, chromaStride, targetBlocks[4], cbOffset, chromaStride, ref costs[4]);
            this.SumAbsDiff8(sourceBlocks[5], sourceCrOffset, chromaStride, targetBlocks[5], crOffset, chromaStride, ref costs[5]);
        }

        /// <summary>
        /// Copies one dx, dy pair into vectors[0] to [3]; the array needs at least four entries,
        /// and any entries after those keep their values.
        /// </summary>
        private void FillVectors(MotionVector[] vectors, short dx, short dy)
        {
            int i = 0;
            while (i < 4)
            {
                vectors[i].dx = dx;
                vectors[i].dy = dy;
                i++;
            }
        }

        /// <summary>
        /// Writes the same validPredIntra flag into block[0] to block[5] of the macroblock.
        /// </summary>
        private void SetBlockIntraFlags(Macroblock macroblock, byte flag)
        {
            for (int i = 0; i < 6; i++)
            {
                macroblock.block[i].validPredIntra = flag;
            }
        }
    }
}
