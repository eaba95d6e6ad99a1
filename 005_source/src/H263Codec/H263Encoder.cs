/*
 * Decodes the six 8x8 blocks of a macroblock (four luma, then two chroma, picked by cbp bits 0x20
 * down to 0x01) and builds motion-compensated predictions for the same layout. Intra blocks
 * predict their DC and first AC row or column from neighbour entries in the shared
 * VideoSeq.IntraPredBuff table, then write their own results back into it, so each macroblock
 * depends on its neighbours having been decoded first. Inter residuals go into a caller buffer of
 * six consecutive 64-entry blocks and are inverse-transformed in place. CompensateMotion fills an
 * output laid out as 16x16 luma at stride 16, then U at 256 and V at 320 at stride 8, and then
 * runs a second set of vectors over clipped sub-regions of it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
namespace H263Codec {
    internal partial class H263Encoder : MotionCompensator {

        #region intra block functions
        /// Decode the six blocks of an intra macroblock, apply DC/AC
        /// prediction from the neighbouring blocks and write the pixels.
        private int DecodeIntraMacroBlock(int macroblockIndex, int cbp, int quant, int chromaQuant, int predictionMode,
          byte[][] planes, int[] offsets, int[] strides) {
            // One coefficient buffer serves all six blocks, so it is cleared at the start of every
            // iteration.
            short[] block = new short[64];
            int blockIndex;
            // The mask starts at bit 5 and shifts right once per block, so block 0 tests 0x20 and
            // block 5 tests 0x01.
            int mask = 0x20;
            int lastIndex = 0;
            int modQuant = VideoSeq.VideoPicture.oppmodes.modQuant; // constant
            for (blockIndex = 0; blockIndex < 6; blockIndex++, mask >>= 1) {
                H263Codec2.DctBlock[] predBlocks = VideoSeq.IntraPredBuff.block;
                // Each macroblock owns six consecutive prediction entries. Neighbours are read
                // through ipredA and ipredC, and this block's results are stored six entries
                // further on, at predIndex + 6.
                int predIndex = 6 * macroblockIndex + blockIndex;
                ClearBlockShorts(block); // clear all 64 positions
                // Blocks 4 and 5 are chroma. Overwriting quant here also carries into the second
                // chroma block.
                if (blockIndex > 3) {
                    quant = chromaQuant;
                }
                if ((cbp & mask) != 0) {
                    // On success the decoder sets lastIndex through the ref argument. On failure
                    // the whole macroblock is abandoned, and blocks already written to the planes
                    // stay written.
                    if (DecodeIntraCoefficients(block, 0, ref lastIndex, cbp & mask, quant, 1, predictionMode,
                      modQuant) != OkResult) {
                        return ErrorCode;
                    }
                } else {// block was not coded
                    // A lastIndex of zero means no AC coefficients were decoded, so the block
                    // takes the DC-only path unless AC prediction adds nonzero values.
                    lastIndex = 0;
                }

                // The A entry supplies a stored first column (dct_acA) and the C entry a stored
                // first row (dct_acC).
                int leftIndex = predBlocks[predIndex].ipredA;
                int topIndex = predBlocks[predIndex].ipredC;
                int acPredicted = 0;
                int dc;
                int value;
                int i;
                if (predictionMode == VlcSelectorB) {
                    // A negative dct_dc marks a neighbour with no usable value. For example, left
                    // 1000 and top 1040 average to 1020, one available value is used as is, and
                    // none gives 1024.
                    if (predBlocks[leftIndex].dct_dc >= 0) {
                        dc = predBlocks[leftIndex].dct_dc;
                        if (predBlocks[topIndex].dct_dc >= 0) {
                            dc = (dc + predBlocks[topIndex].dct_dc) >> 1;
                        }
                    } else {
                        dc = predBlocks[topIndex].dct_dc >= 0 ? predBlocks[topIndex].dct_dc : 1024;
                    }
                    // DC-only prediction leaves AC untouched, so decoded AC values are clamped to
                    // the signed 12-bit range only when there are any and quant exceeds 8 or
                    // modQuant is set.
                    if (lastIndex != 0 && (quant > 8 || modQuant != 0)) {
                        for (i = 1; i < 64; i++) {
                            ClampShortByRef(ref block[i], -2048, 2047);
                        }
                    }
                } else if (predictionMode == bDirectTrb) {
                    // Vertical prediction: the DC and first row come from the upper neighbour when
                    // it is available.
                    if (predBlocks[topIndex].dct_dc >= 0) {
                        dc = predBlocks[topIndex].dct_dc;
                        short[] topAc = predBlocks[topIndex].dct_acC;
                        // Row positions 1 to 7 add the neighbour's stored row. Any nonzero sum
                        // sets acPredicted so the block is not treated as DC only.
                        for (i = 1; i < 8; i++) {
                            value = block[i] + topAc[i];
                            ClampIntByRef(ref value, -2048, 2047);
                            block[i] = (short)value;
                            if (value != 0) {
                                acPredicted = 1;
                            }
                        }
                        // Positions 1 to 7 were just clamped, so only 8 to 63 remain, and they can
                        // hold values only when lastIndex is past 7.
                        if (lastIndex > 7 && (quant > 8 || modQuant != 0)) {
                            for (i = 8; i < 64; i++) {
                                ClampShortByRef(ref block[i], -2048, 2047);
                            }
                        }
                    } else {
                        // Without an upper neighbour, the DC falls back to 1024 and no AC is
                        // predicted, so every decoded coefficient is clamped.
                        dc = 1024;
                        if (lastIndex != 0 && (quant > 8 || modQuant != 0)) {
                            for (i = 1; i < 64; i++) {
                                ClampShortByRef(ref block[i], -2048, 2047);
                            }
                        }
                    }
                } else {
                    if (predBlocks[leftIndex].dct_dc >= 0) {
                        dc = predBlocks[leftIndex].dct_dc;
                        short[] leftAc = predBlocks[leftIndex].dct_acA;
                        // Column positions 8, 16, …, 56 add the left neighbour's stored column,
                        // clamped the same way.
                        for (i = 1; i < 8; i++) {
                            value = block[i * 8] + leftAc[i];
                            ClampIntByRef(ref value, -2048, 2047);
                            block[i * 8] = (short)value;
                            if (value != 0) {
                                acPredicted = 1;
                            }
                        }
                    } else {
                        dc = 1024;
                    }
                }

                // add the DC prediction
                dc += block[0];
                // Forces the DC odd, then clamps it to 0..2047. For example, a prediction of 1024
                // plus a residual of 6 gives 1030, which becomes 1031.
                dc |= 1;
                ClampIntByRef(ref dc, 0, 2047);
                block[0] = (short)dc;

                // A full inverse transform is needed whenever any AC coefficient is nonzero,
                // whether it was decoded or predicted.
                if ((lastIndex | acPredicted) != 0) {
                    ReconstructIntraBlock(block, 0, planes[blockIndex], offsets[blockIndex], strides[blockIndex]);
                    // Saves the reconstructed first row and first column so that later blocks
                    // using this entry as a neighbour can predict from it.
                    for (i = 1; i < 8; i++) {
                        predBlocks[predIndex + 6].dct_acC[i] = block[i];
                        predBlocks[predIndex + 6].dct_acA[i] = block[i * 8];
                    }
                } else {// only the DC value is present
                    // DC-only shortcut: divides by 8 with rounding and fills all 64 pixels with
                    // one value. For example, 1031 becomes 1035 >> 3 = 129, capped by
                    // CapReferenceToLimit at 255.
                    value = (block[0] + 4) >> 3;
                    CapReferenceToLimit(ref value, 255);
                    FillBlockBytes(planes[blockIndex], offsets[blockIndex], strides[blockIndex], (byte)value);
                    // Zeroes the stored AC so that blocks predicting from a DC-only block add
                    // nothing.
                    for (i = 1; i < 8; i++) {
                        predBlocks[predIndex + 6].dct_acC[i] = 0;
                        predBlocks[predIndex + 6].dct_acA[i] = 0;
                    }
                }
                // The stored DC is at least 0 after the clamp, so later blocks' >= 0 checks treat
                // this entry as available.
                predBlocks[predIndex + 6].dct_dc = block[0];
            }

            return SuccessCode;
        }

        /// Decode the coded residual blocks of an inter macroblock
        /// and apply the inverse transform to each of them.
        private int DecodeInterBlocks(short[] blocks, int offset, int quant, int chromaQuant, int cbp) {
            int lastIndex = 0;
            int mask = 0x20;
            int blockOffset = offset;
            int modQuant = VideoSeq.VideoPicture.oppmodes.modQuant; // constant
            int altInterVlc = VideoSeq.VideoPicture.oppmodes.altInterVLC; // constant
            // All six blocks are cleared up front, so blocks skipped below keep a zero residual.
            ClearSixBlocks(blocks);
            // blockOffset advances by 64 for every block, coded or not, keeping each block at a
            // fixed position in the buffer.
            for (int blockIndex = 0; blockIndex < 6; blockIndex++, mask >>= 1, blockOffset += 64) {
                if (blockIndex > 3) {
                    quant = chromaQuant;
                }
                if ((cbp & mask) == 0) {
                    continue;   // skip non-coded block
                }
                // The alternative-VLC path decodes into a temporary array, then dequantizes and
                // scatters the coefficients into the block's position.
                if (altInterVlc != 0) {
                    short[] coefficients = new short[64];
                    // The escape decoder runs only when the first decoder fails, and an error is
                    // returned only if both fail.
                    if (DecodeAltInterCoefficients(coefficients, 0, ref lastIndex, modQuant, VlcSelectorA) != OkResult
                      && DecodeAltInterCoefficientsEscape(coefficients, 0, ref lastIndex, 1, modQuant, VlcSelectorA) != OkResult) {
                        return ErrorCode;
                    }
                    DequantizeCoefficients(coefficients, 0, lastIndex, quant, modQuant);
                    ScatterCoefficients(coefficients, 0, blocks, blockOffset, lastIndex, VlcSelectorB);
                } else if (DecodeInterCoefficients(blocks, blockOffset, ref lastIndex, quant, modQuant) != OkResult) {
                    return ErrorCode;
                }

                // The transform is chosen by lastIndex plus probes of positions 16 (row 2, column
                // 0) and 32 (row 4, column 0). A DC-only block is filled with (dc + 4) >> 3, so a
                // DC of 80 gives 84 >> 3 = 10.
                if (lastIndex == 0) {
                    FillShortBlock((short)((blocks[blockOffset] + 4) >> 3), blocks, blockOffset);
                } else if (lastIndex <= 4 && blocks[blockOffset + 16] == 0) {
                    InverseTransformTopRows(blocks, blockOffset);
                } else if (lastIndex > 13 || blocks[blockOffset + 32] != 0) {
                    InverseTransformFull(blocks, blockOffset);
                } else {
                    InverseTransformPartial(blocks, blockOffset);
                }
            }
            return SuccessCode;
        }
        #endregion

        #region motion compensation, prediction and motion vector functions

        /// <summary>
        /// Each call first writes the plain prediction into output, then applies overlapVectors and
        /// overlapChromaVector to clipped parts of the same output positions.
        /// </summary>
        private int CompensateMotion(byte[] lumaRef, int lumaOffset, int lumaStride, byte[] chromaRefU, int chromaOffset,
          byte[] chromaRefV, int mbLine, int chromaStride, byte[] overlapLuma, int mbColumn, int overlapLumaStride,
          byte[] overlapU, int overlapUOffset, byte[] overlapV, int overlapVOffset, int overlapChromaStride,
          byte[] output, int outputOffset, MediaCodec.MotionCore.MotionVector[] vectors,
          MediaCodec.MotionCore.MotionVector chromaVector, MediaCodec.MotionCore.MotionVector[] overlapVectors,
          MediaCodec.MotionCore.MotionVector overlapChromaVector, int fourVectors) {
            int left, right, top, bottom, x0, x1, y0, y1;
            H263Codec2.Dimensions region = new H263Codec2.Dimensions();
            int overlapOffset = 0;

            // In four-vector mode, each vector predicts one 8x8 quadrant. Output offsets 8 and 128
            // are one half-width and eight rows of the 16-wide luma area.
            if (fourVectors != 0) {
                // Prediction: four vectors, 8x8 luma blocks
                PredictBlock8ByVector(lumaRef, lumaOffset, lumaStride, output, outputOffset, 16, vectors[0], 0);
                PredictBlock8ByVector(lumaRef, lumaOffset + 8, lumaStride, output, outputOffset + 8, 16, vectors[1], 0);
                PredictBlock8ByVector(lumaRef, lumaOffset + 8 * lumaStride, lumaStride, output, outputOffset + 128, 16,
                  vectors[2], 0);
                PredictBlock8ByVector(lumaRef, lumaOffset + 8 + 8 * lumaStride, lumaStride, output,
                  outputOffset + 8 + 128, 16, vectors[3], 0);
            } else {
                // Prediction: one vector, 16x16 luma
                PredictBlock16ByVector(lumaRef, lumaOffset, lumaStride, output, outputOffset, 16, vectors[0], 0);
            }
            // Both chroma planes share one vector and the same chromaOffset. U starts right after
            // the 256 luma bytes and V 64 bytes later, each at stride 8.
            PredictBlock8ByVector(chromaRefU, chromaOffset, chromaStride, output, outputOffset + 256, 8,
              chromaVector, 0);  // U component
            PredictBlock8ByVector(chromaRefV, chromaOffset, chromaStride, output, outputOffset + 320, 8,
              chromaVector, 0);  // V component

            // The overlap luma offset starts at 0, and the U and V offsets start from the caller's
            // values, before ChromaBlockIndex's result for the vector is added.
            overlapOffset += ChromaBlockIndex(overlapVectors[0].dx, overlapVectors[0].dy, overlapLumaStride);
            overlapUOffset += ChromaBlockIndex(overlapChromaVector.dx, overlapChromaVector.dy, overlapChromaStride);
            overlapVOffset += ChromaBlockIndex(overlapChromaVector.dx, overlapChromaVector.dy, overlapChromaStride);

            // Compute the help variables for access into the reference frame
            left = (-overlapVectors[0].dx + 1) >> 1;
            right = 16 - ((overlapVectors[0].dx + 1) >> 1);
            top = (-overlapVectors[0].dy + 1) >> 1;
            bottom = 16 - ((overlapVectors[0].dy + 1) >> 1);
            x0 = Maximum(left, 0);
            x1 = Minimum(right, 8);
            region.width = x1 - x0;
            y0 = Maximum(top, 0);
            y1 = Minimum(bottom, 8);
            region.height = y1 - y0;
            PredictRegionByVector(overlapLuma, overlapOffset + x0 + y0 * overlapLumaStride, overlapLumaStride, region,
              output, outputOffset + x0 + y0 * 16, 16, overlapVectors[0]);

            // Quadrant bit 0 shifts by 8 columns and bit 1 by 8 rows ((quadrant & 2) * 4 = 8), so
            // quadrants 1, 2 and 3 start at (8,0), (0,8) and (8,8).
            if (fourVectors != 0) {
                for (int quadrant = 1; quadrant < 4; quadrant++) {
                    left = ((-overlapVectors[quadrant].dx + 1) >> 1) - (quadrant & 1) * 8;
                    right = 16 - ((overlapVectors[quadrant].dx + 1) >> 1) - (quadrant & 1) * 8;
                    top = ((-overlapVectors[quadrant].dy + 1) >> 1) - (quadrant & 2) * 4;
                    bottom = 16 - ((overlapVectors[quadrant].dy + 1) >> 1) - (quadrant & 2) * 4;
                    x0 = Maximum(left, 0);
                    x1 = Minimum(right, 8);
                    region.width = x1 - x0;
                    y0 = Maximum(top, 0);
                    y1 = Minimum(bottom, 8);
                    region.height = y1 - y0;
                    // The offset is recomputed from zero for each quadrant rather than added to
                    // the previous value.
                    overlapOffset = ChromaBlockIndex(overlapVectors[quadrant].dx, overlapVectors[quadrant].dy,
                      overlapLumaStride) + (quadrant & 1) * 8 + (quadrant & 2) * 4 * overlapLumaStride + x0
                      + y0 * overlapLumaStride;
                    PredictRegionByVector(overlapLuma, overlapOffset, overlapLumaStride, region, output,
                      outputOffset + (quadrant & 1) * 8 + (quadrant & 2) * 4 * 16 + x0 + y0 * 16, 16,
                      overlapVectors[quadrant]);
                }
            } else {
                // One vector means the top-left bounds can be reused by shifting them 8. x0 and
                // the width are saved because the top-right step overwrites them before the
                // bottom-left step needs them.
                int firstX0 = x0;
                int firstWidth = region.width;
                // Top-right shifts only the horizontal bounds and keeps the row range from the
                // top-left quadrant.
                x0 = Maximum(left - 8, 0);
                x1 = Minimum(right - 8, 8);
                region.width = x1 - x0;
                PredictRegionByVector(overlapLuma, overlapOffset + 8 + x0 + y0 * overlapLumaStride, overlapLumaStride,
                  region, output, outputOffset + 8 + x0 + y0 * 16, 16, overlapVectors[0]);
                region.width = firstWidth;
                // Bottom-left restores the saved column range and shifts only the vertical bounds.
                y0 = Maximum(top - 8, 0);
                y1 = Minimum(bottom - 8, 8);
                region.height = y1 - y0;
                PredictRegionByVector(overlapLuma, overlapOffset + 8 * overlapLumaStride + firstX0
                  + y0 * overlapLumaStride, overlapLumaStride, region, output, outputOffset + 128 + firstX0 + y0 * 16,
                  16, overlapVectors[0]);
                // Bottom-right combines the top-right column range, still held in x0 and x1, with
                // the bottom-left row range, so these three steps must stay in this order.
                region.width = x1 - x0;
                PredictRegionByVector(overlapLuma, overlapOffset + 8 * overlapLumaStride + 8 + x0
                  + y0 * overlapLumaStride, overlapLumaStride, region, output,
                  outputOffset + 8 + 128 + x0 + y0 * 16, 16, overlapVectors[0]);
            }

            // chroma blocks
            left = (-overlapChromaVector.dx + 1) >> 1;
            right = 8 - ((overlapChromaVector.dx + 1) >> 1);
            top = (-overlapChromaVector.dy + 1) >> 1;
            bottom = 8 - ((overlapChromaVector.dy + 1) >> 1);
            x0 = Maximum(left, 0);
            x1 = Minimum(right, 8);
            y0 = Maximum(top, 0);
            y1 = Minimum(bottom, 8);
            region.width = x1 - x0;
            region.height = y1 - y0;
            PredictRegionByVector(overlapU, overlapUOffset + x0 + y0 * overlapChromaStride, overlapChromaStride,
              region, output, outputOffset + 256 + x0 + y0 * 8, 8, overlapChromaVector);
            PredictRegionByVector(overlapV, overlapVOffset + x0 + y0 * overlapChromaStride, overlapChromaStride,
              region, output, outputOffset + 320 + x0 + y0 * 8, 8, overlapChromaVector);
            return SuccessCode;
        }

        #endregion
    }
}
