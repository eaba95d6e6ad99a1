/*
 * Codes the residual of an inter macroblock, walks the coded blocks for dequantization, copies
 * reconstructed pixels into the frame planes, rebuilds an intra block from DC/AC prediction, and
 * refines a motion vector to half-pixel precision. Coefficient buffers hold six 64-entry blocks:
 * four 8x8 luma blocks, then Cb at 256 and Cr at 320. DequantizeBlocks reads a six-bit mask in
 * which block 0 is bit 0x20 and block 5 is bit 0x01. The methods share the lumaStride and
 * chromaStride fields, and DecodeBlockCoefficients also reads the macroblocks array.
 */
using H263Codec;
using MediaCodec.MotionCore;
using App.Sampling.SyncSamples;

namespace App.Compression.Motion
{
    internal sealed partial class H263Encoder : MotionCompensator
    {
        /// <summary>
        /// Returns the coded-block mask that ComputeMaskPositive derives from blockCodes. Each of
        /// the six blocks is transformed and quantized only if its own SAD reaches the threshold;
        /// otherwise its code and DC entry are set to zero.
        /// </summary>
        private int EncodeInterMacroblock(byte[] luma, int lumaOffset, byte[] cb, int cbOffset, byte[] cr, int crOffset, short[] coefficients, int[] blockCodes, int quantizer, byte[] prediction, int macroblockSad)
        {
            int mask = 0;
            int cbSad = 0, crSad = 0;
            int sad0 = 0, sad1 = 0, sad2 = 0, sad3 = 0;
            // Per-block threshold: with quantizer 4 a block is coded when its SAD is at least 64.
            int threshold = quantizer * 16;
            // Whole-macroblock gate: with quantizer 4, a macroblock SAD below 80 marks all four
            // luma blocks uncoded without measuring them, but chroma is still tested below.
            if (macroblockSad >= quantizer * 20)
            {
                // Prediction is a 16-wide luma area, so offsets 0, 8, 128 (8 rows of 16) and 136
                // select the top-left, top-right, bottom-left and bottom-right quadrants. Each
                // call is given the block's 64-entry slot in coefficients, which ForwardDct then
                // transforms.
                this.ComputeSad(luma, lumaOffset, lumaStride, prediction, 0, 16, coefficients, 0, 8, ref sad0);
                this.ComputeSad(luma, lumaOffset + 8, lumaStride, prediction, 8, 16, coefficients, 64, 8, ref sad1);
                this.ComputeSad(luma, lumaOffset + 8 * lumaStride, lumaStride, prediction, 128, 16, coefficients, 128, 8, ref sad2);
                this.ComputeSad(luma, lumaOffset + 8 * lumaStride + 8, lumaStride, prediction, 136, 16, coefficients, 192, 8, ref sad3);
                // A block under the threshold gets code 0 and a zeroed DC. Its other 63 entries
                // are left as ComputeSad wrote them.
                if (sad0 >= threshold)
                {
                    ForwardDct(coefficients, 0);
                    this.QuantizeCoefficients(coefficients, 0, quantizer, ref blockCodes[0], QuantSettings.ModQuant);
                }
                else
                {
                    blockCodes[0] = 0;
                    coefficients[0] = 0;
                }
                if (sad1 >= threshold)
                {
                    ForwardDct(coefficients, 64);
                    this.QuantizeCoefficients(coefficients, 64, quantizer, ref blockCodes[1], QuantSettings.ModQuant);
                }
                else
                {
                    blockCodes[1] = 0;
                    coefficients[64] = 0;
                }
                if (sad2 >= threshold)
                {
                    ForwardDct(coefficients, 128);
                    this.QuantizeCoefficients(coefficients, 128, quantizer, ref blockCodes[2], QuantSettings.ModQuant);
                }
                else
                {
                    blockCodes[2] = 0;
                    coefficients[128] = 0;
                }
                if (sad3 >= threshold)
                {
                    ForwardDct(coefficients, 192);
                    this.QuantizeCoefficients(coefficients, 192, quantizer, ref blockCodes[3], QuantSettings.ModQuant);
                }
                else
                {
                    blockCodes[3] = 0;
                    coefficients[192] = 0;
                }
            }
            else
            {
                // Same result as four failed threshold tests, reached without computing any luma
                // SAD.
                blockCodes[0] = blockCodes[1] = blockCodes[2] = blockCodes[3] = 0;
                coefficients[0] = coefficients[64] = coefficients[128] = coefficients[192] = 0;
            }
            // Chroma prediction follows the 256 luma bytes with stride 8: Cb at 256 and Cr at 320.
            // It matches the coefficient slots.
            this.ComputeSad(cb, cbOffset, chromaStride, prediction, 256, 8, coefficients, 256, 8, ref cbSad);
            this.ComputeSad(cr, crOffset, chromaStride, prediction, 320, 8, coefficients, 320, 8, ref crSad);
            if (cbSad >= threshold)
            {
                ForwardDct(coefficients, 256);
                this.QuantizeCoefficients(coefficients, 256, quantizer, ref blockCodes[4], QuantSettings.ModQuant);
            }
            else
            {
                blockCodes[4] = 0;
                coefficients[256] = 0;
            }
            if (crSad >= threshold)
            {
                ForwardDct(coefficients, 320);
                this.QuantizeCoefficients(coefficients, 320, quantizer, ref blockCodes[5], QuantSettings.ModQuant);
            }
            else
            {
                blockCodes[5] = 0;
                coefficients[320] = 0;
            }
            this.ComputeMaskPositive(ref mask, blockCodes);
            return mask;
        }

        /// <summary>
        /// Visits the six blocks in order and calls EvaluateCandidates only for blocks whose mask
        /// bit is set, passing that block's entry from levels.
        /// </summary>
        private void DequantizeBlocks(short[] coefficients, int mask, int[] levels)
        {
            // bit and block move together: block 0 tests 0x20, block 1 tests 0x10, and so on down
            // to block 5 with 0x01.
            int bit = 0x20, block = 0;
            do
            {
                if ((mask & bit) != 0)
                {
                    // block << 6 is the block's coefficient slot, for example block 3 gives 192.
                    this.EvaluateCandidates(coefficients, block << 6, levels[block], QuantSettings.ModQuant, ScanTableA);
                }
                bit >>= 1;
                block++;
            } while (block < 6);
        }

        /// <summary>
        /// Copies a reconstructed macroblock from blockBuffer (luma at stride 16, Cb at +256 and Cr
        /// at +320 at stride 8) into the three planes.
        /// </summary>
        private void ReconstructResidual(byte[] luma, int lumaOffset, byte[] cb, int cbOffset, byte[] cr, int crOffset, byte[] blockBuffer, int blockOffset)
        {
            // When SkipResidual is nonzero, squared errors between blockBuffer and the planes are
            // first added to the per-plane totals. They are taken before the rows are copied.
            if (SkipResidual != 0)
            {
                LumaBitCount += this.MacroblockSquaredError(blockBuffer, blockOffset, 16, luma, lumaOffset, lumaStride);
                CbBitCount += this.BlockSquaredError(blockBuffer, blockOffset + 4 * 64, 8, cb, cbOffset, chromaStride);
                CrBitCount += this.BlockSquaredError(blockBuffer, blockOffset + 5 * 64, 8, cr, crOffset, chromaStride);
            }
            CopyRows16(blockBuffer, blockOffset, 16, luma, lumaOffset, lumaStride);
            this.CopyRows8(blockBuffer, blockOffset + 4 * 64, 8, cb, cbOffset, chromaStride);
            this.CopyRows8(blockBuffer, blockOffset + 5 * 64, 8, cr, crOffset, chromaStride);
        }

        /// <summary>
        /// Rebuilds one intra block. It predicts DC, and for the LevelTwo and other non-ScanTableA
        /// modes also the first column or row, from the left (A) or top (C) neighbour. The block is
        /// then written either through StoreBlock or as a flat DC fill, and its first row and
        /// column are saved in state for later neighbours.
        /// </summary>
        private void DecodeBlockCoefficients(byte[] destination, int destinationOffset, int stride, short[] block, MacroblockPredictionState state, int lastIndex, int coded, int predictionMode, int quantizer)
        {
            short[] leftAc, topAc;
            leftAc = topAc = null;
            short dc;
            int nonZero;
            // An index of -1 means there is no neighbour on that side. The prediction then falls
            // back to 1024.
            int indexA = state.predAmc, blockA = state.predAb;
            int indexC = state.predCmc, blockC = state.predCb;
            if (indexA > -1)
                if (macroblocks[indexA].block[blockA].validPredIntra != 0)
                    if (macroblocks[indexA].block[blockA].dct_acA != null)
                        leftAc = macroblocks[indexA].block[blockA].dct_acA;
            if (indexC > -1)
                if (macroblocks[indexC].block[blockC].validPredIntra != 0)
                    if (macroblocks[indexC].block[blockC].dct_acA != null)
                        topAc = macroblocks[indexC].block[blockC].dct_acC;
            // For coded blocks nonZero takes the quantizer value only as a flag, so a nonzero
            // quantizer forces the AC scan further down.
            if (coded != 0)
            {
                this.ReconstructResidual(block, 0, quantizer, lastIndex, 1, QuantSettings.ModQuant);
                nonZero = quantizer;
            }
            else
            {
                // Uncoded blocks in ScanTableA mode only reset DC; in other modes the whole block
                // is cleared before prediction is added.
                if (predictionMode != ScanTableA)
                    base.ClearBlockShorts(block);
                else block[0] = 0;
                nonZero = 0;
            }
            // DC-only prediction: with left DC 1000 and top DC 1003, dc = (2003 + 1) >> 1 = 1002.
            if (predictionMode == ScanTableA)
            {
                if (leftAc != null)
                {
                    if (topAc != null)
                        dc = (short)(leftAc[0] + topAc[0] + 1 >> 1);
                    else dc = leftAc[0];
                }
                else
                {
                    if (topAc != null)
                        dc = topAc[0];
                    else dc = 1024;
                }
                // Example: 1002 plus a residual DC of 5 gives 1007. It is already odd, so the OR
                // leaves it and it lies inside 0..2047.
                dc += block[0];
                dc |= 1;
                dc = (short)this.ClampIntoRange(dc, 0, 2047);
                block[0] = dc;
            }
            else if (predictionMode == LevelTwo)
            {
                // LevelTwo mode takes DC and the first column (entries index*8) from the left
                // neighbour. Without one, DC is predicted as 1024 and no AC is added.
                if (leftAc != null)
                {
                    block[0] = (short)(block[0] + leftAc[0]);
                    block[0] |= 1;
                    block[0] = (short)this.ClampIntoRange(block[0], 0, 2047);
                    for (int index = 1; index < 8; index++)
                    {
                        block[index * 8] = (short)(block[index * 8] + leftAc[index]);
                        block[index * 8] = (short)this.ClampIntoRange(block[index * 8], -2048, 2047);
                        // Any nonzero predicted column entry makes nonZero nonzero, so the AC scan
                        // below runs even for an uncoded block.
                        nonZero = (short)nonZero | block[index * 8];
                    }
                }
                else
                {
                    block[0] = (short)(block[0] + 1024);
                    block[0] |= 1;
                    block[0] = (short)this.ClampIntoRange(block[0], 0, 2047);
                }
            }
            else
            {
                // Remaining modes do the same with the top neighbour's first row (entries 1..7).
                if (topAc != null)
                {
                    block[0] = (short)(block[0] + topAc[0]);
                    block[0] |= 1;
                    block[0] = (short)this.ClampIntoRange(block[0], 0, 2047);
                    for (int index = 1; index < 8; index++)
                    {
                        block[index] = (short)(block[index] + topAc[index]);
                        block[index] = (short)this.ClampIntoRange(block[index], -2048, 2047);
                        nonZero = (short)nonZero | block[index];
                    }
                }
                else
                {
                    block[0] = (short)(block[0] + 1024);
                    block[0] |= 1;
                    block[0] = (short)this.ClampIntoRange(block[0], 0, 2047);
                }
            }
            // nonZero is reused for the first nonzero AC position. When an AC entry exists (or DC
            // is zero), the block goes through StoreBlock and its first row and column are kept as
            // the next neighbours' predictors.
            if (nonZero != 0)
            {
                nonZero = 0;
                for (int position = 1; position < 64; position++)
                {
                    if (block[position] != 0)
                    {
                        nonZero = position;
                        break;
                    }
                }
                if (block[0] == 0 || nonZero != 0)
                {
                    this.StoreBlock(block, 0, stride, destination, destinationOffset);
                    for (int index = 0; index < 8; index++)
                    {
                        state.dct_acC[index] = block[index];
                        state.dct_acA[index] = block[index * 8];
                    }
                    return;
                }
            }
            // DC-only path: saved predictors are zeroed except their DC, and the block is filled
            // with one byte value.
            base.ClearEightShorts(state.dct_acA);
            base.ClearEightShorts(state.dct_acC);
            state.dct_acC[0] = state.dct_acA[0] = block[0];
            // (dc + 4) >> 3 rounds to the nearest; for example DC 1007 gives 1011 >> 3 = 126. DC
            // 2047 would give 256, which the cap turns into 255.
            dc = (short)this.CapIntToLimit(block[0] + 4 >> 3, 255);
            this.FillBlockBytes(destination, destinationOffset, stride, (byte)dc);
        }

        /// <summary>
        /// Tests the eight half-pixel positions around integer vector (x, y) in raster order from
        /// up-left to down-right. It keeps the first strictly lower cost and stops early once the
        /// best cost is at or below threshold.
        /// </summary>
        private void FindBestMotionVector(byte[] current, int currentOffset, byte[] reference, int referenceOffset, int stride, int minX, int maxX, int minY, int maxY, int x, int y, ref int bestError,
            MotionVector vector, int threshold)
        {
            // stepX and stepY stay 0 when no neighbour beats the incoming bestError. The result is
            // then the integer vector doubled and bestError is unchanged.
            int cost = 0, stepY = 0, stepX = 0, best;
            best = bestError;
            // The loop body runs once; do/while(false) only allows break to skip the remaining
            // candidates.
            do
            {
                // Each candidate is tested only when the integer step toward it stays within
                // minX..maxX and minY..maxY.
                if (x > minX && y > minY)
                {
                    // The reference offset points at the top-left integer pixel of the pair or
                    // quad around the half-pixel position. The last argument selects the cost
                    // variant: LevelTwelve for diagonals, LevelFour for vertical and LevelEight
                    // for horizontal neighbours.
                    this.SubBlockCost8(current, currentOffset, stride, reference, referenceOffset + (y - 1) * stride + x - 1, stride, ref cost, LevelTwelve);
                    if (cost < best)
                    {
                        stepY = -1;
                        stepX = -1;
                        best = cost;
                        if (best <= threshold) break;
                    }
                }
                if (y > minY)
                {
                    this.SubBlockCost8(current, currentOffset, stride, reference, referenceOffset + (y - 1) * stride + x, stride, ref cost, LevelFour);
                    if (cost < best)
                    {
                        stepY = -1;
                        stepX = 0;
                        best = cost;
                        if (best <= threshold) break;
                    }
                }
                if (x < maxX && y > minY)
                {
                    this.SubBlockCost8(current, currentOffset, stride, reference, referenceOffset + (y - 1) * stride + x, stride, ref cost, LevelTwelve);
                    if (cost < best)
                    {
                        stepY = -1;
                        stepX = 1;
                        best = cost;
                        if (best <= threshold) break;
                    }
                }
                if (x > minX)
                {
                    this.SubBlockCost8(current, currentOffset, stride, reference, referenceOffset + y * stride + x - 1, stride, ref cost, LevelEight);
                    if (cost < best)
                    {
                        stepY = 0;
                        stepX = -1;
                        best = cost;
                        if (best <= threshold) break;
                    }
                }
                if (x < maxX)
                {
                    this.SubBlockCost8(current, currentOffset, stride, reference, referenceOffset + y * stride + x, stride, ref cost, LevelEight);
                    if (cost < best)
                    {
                        stepY = 0;
                        stepX = 1;
                        best = cost;
                        if (best <= threshold) break;
                    }
                }
                if (x > minX && y < maxY)
                {
                    this.SubBlockCost8(current, currentOffset, stride, reference, referenceOffset + y * stride + x - 1, stride, ref cost, LevelTwelve);
                    if (cost < best)
                    {
                        stepY = 1;
                        stepX = -1;
                        best = cost;
                        if (best <= threshold) break;
                    }
                }
                if (y < maxY)
                {
                    this.SubBlockCost8(current, currentOffset, stride, reference, referenceOffset + y * stride + x, stride, ref cost, LevelFour);
                    if (cost < best)
                    {
                        stepY = 1;
                        stepX = 0;
                        best = cost;
                        if (best <= threshold) break;
                    }
                }
                if (x < maxX && y < maxY)
                {
                    // This is the last candidate, so no threshold test is needed before the loop
                    // ends.
                    this.SubBlockCost8(current, currentOffset, stride, reference, referenceOffset + y * stride + x, stride, ref cost, LevelTwelve);
                    if (cost < best)
                    {
                        stepY = 1;
                        stepX = 1;
                        best = cost;
                    }
                }
            } while (false);
            // Vectors are in half-pixel units: x = 3 with stepX = -1 gives dx = 5, that is 2.5
            // pixels.
            vector.dx = (short)((x << 1) + stepX);
            vector.dy = (short)((y << 1) + stepY);
            bestError = best;
        }
    }
}
