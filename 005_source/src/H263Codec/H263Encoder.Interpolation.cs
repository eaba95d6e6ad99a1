/*
 * Resamples reference picture planes into output planes and reads a group-of-blocks header from
 * the bit stream. Resampling happens in one of two ways: a block is warped along four motion
 * vectors with bilinear weights, or a region is upsampled with fixed 3:1 and 9:3:3:1 filters.
 * ReconstructBlocks walks all three planes and fetches every source sample through SamplePixel.
 * SamplePixel either clamps the position or returns a fallback value, depending on whether
 * sampleIndex equals currentGob. InterpolateRegion picks the half or quarter filter by mode.
 * ParseGobHeader consumes a start code and stores the header fields in VideoSeq.VideoPicture.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using H263Codec2;
using MediaCodec.MotionCore;

namespace H263Codec
{
    partial class H263Encoder : MotionCompensator
    {
        /// <summary>
        /// Fills outY, outU and outV by warping the reference planes. The four vectors are combined
        /// into corner displacements scaled by 16. For each output column a start address and a
        /// per-line step are derived, and the inner loop walks down the column adding that step.
        /// Each address is split into an integer sample position and a fraction in 1/precision
        /// units, and four neighbouring samples are blended. frameSize sets the walked area and the
        /// sampling bounds, while referenceSize only enters the displacement terms. vectors must
        /// hold at least four entries.
        /// </summary>
        private void ReconstructBlocks(byte[] refY, int refYOffset, int refYStride, Dimensions frameSize, byte[] refU, int refUOffset, int refUStride, byte[] refV, int refVOffset, int refVStride, byte[] outY, int outYOffset, int outYStride, Dimensions referenceSize, byte[] outU, int outUOffset, int outUStride, byte[] outV, int outVOffset, int outVStride, MotionVector[] vectors, int accuracy, int rounding, int sampleIndex, int[] fallback)
        {
            int u;
            int v;
            int z;
            int w;

            int n;
            int k;

            int YFrameWidth, YFrameHeight;
            int UFrameWidth, UFrameHeight;
            int RefFrameYWidth, RefFrameYHeight;

            int YMult, ZMult;
            int precision;
            int span;

            YFrameHeight = frameSize.height;
            YFrameWidth = frameSize.width;
            // Chroma dimensions are half the luma ones rounded up, so a height of 7 gives 3 + 1 =
            // 4.
            UFrameHeight = YFrameHeight / 2 + YFrameHeight % 2;
            UFrameWidth = YFrameWidth / 2 + YFrameWidth % 2;

            // YMult and ZMult are powers of two shifted by the chroma height and width, and serve
            // as blend weights against the full frame height and width below.
            YMult = 1 << UFrameHeight;
            ZMult = 1 << UFrameWidth;

            RefFrameYHeight = referenceSize.height;
            RefFrameYWidth = referenceSize.width;

            // u and v are vector 0 alone. z and w add vector 1, n and k add vector 2, and allZ and
            // allK add all four. Everything is multiplied by 16. z and allZ also carry twice the
            // height difference between reference and frame, and k and allK twice the width
            // difference.
            u = 16 * vectors[0].dx;
            v = 16 * vectors[0].dy;
            z = 16 * (vectors[0].dx + vectors[1].dx + 2 * (RefFrameYHeight - YFrameHeight));
            w = 16 * (vectors[0].dy + vectors[1].dy);

            n = 16 * (vectors[0].dx + vectors[2].dx);
            k = 16 * (vectors[0].dy + vectors[2].dy + 2 * (RefFrameYWidth - YFrameWidth));

            int allZ = 16 * (vectors[0].dx + vectors[1].dx + vectors[2].dx + vectors[3].dx + 2 * (RefFrameYHeight - YFrameHeight));
            int allK = 16 * (vectors[0].dy + vectors[1].dy + vectors[2].dy + vectors[3].dy + 2 * (RefFrameYWidth - YFrameWidth));

            int uULmvdx, uULmvdy, uOXXmvdx, uOXXmvdy, uOOLmvdx, uOOLmvdy, uDXXmvdx, uDXXmvdy;

            uULmvdx = u;
            uULmvdy = v;
            // Linear blends between corner values: the OXX pair moves toward z and w by
            // YMult/YFrameHeight, and the OOL pair by ZMult/YFrameWidth. The DXX pair blends all
            // four corners in both directions. Integer division truncates toward zero.
            uOXXmvdx = ((YFrameHeight - YMult) * u + YMult * z) / YFrameHeight;
            uOXXmvdy = ((YFrameHeight - YMult) * v + YMult * w) / YFrameHeight;
            uOOLmvdx = ((YFrameWidth - ZMult) * u + ZMult * z) / YFrameWidth;
            uOOLmvdy = ((YFrameWidth - ZMult) * v + ZMult * w) / YFrameWidth;
            uDXXmvdx = ((YFrameWidth - ZMult) * ((YFrameHeight - YMult) * u + YMult * z) + ZMult * ((YFrameHeight - YMult) * n + YMult * allZ)) / (YFrameHeight * YFrameWidth);
            uDXXmvdy = ((YFrameWidth - ZMult) * ((YFrameHeight - YMult) * v + YMult * w) + ZMult * ((YFrameHeight - YMult) * k + YMult * allK)) / (YFrameHeight * YFrameWidth);

            // Last valid row and column index of the luma frame, used by SamplePixel for clamping
            // and range checks on every plane, chroma included.
            Dimensions bounds = new Dimensions();
            bounds.width = frameSize.width - 1;
            bounds.height = frameSize.height - 1;

            // Fractional precision of sample positions: accuracy 2 gives halves, 3 gives
            // sixteenths, and any other value gives whole samples.
            if (accuracy == 2)
                precision = 2;
            else if (accuracy == 3)
                precision = 16;
            else
                precision = 1;

            // Fixed-point distance tied to the chroma height and divided by precision; half of it
            // is added to both start addresses below, and span * precision forms part of each
            // column's offsets.
            span = (128 << UFrameHeight) / precision;

            for (int plane = 0; plane < 3; plane++)
            {
                int factor;
                byte[] source;
                int sourceOffset;
                int stride;
                byte[] target;
                int targetOffset;
                int targetStride;

                // Luma uses factor 2 and chroma factor 1. The column and line loops therefore
                // cover the full luma size but only half of it, rounded down, for U and V; a
                // 176-wide frame gives 176 luma and 88 chroma columns.
                if (plane == 0)
                {
                    factor = 2;
                    source = refY;
                    sourceOffset = refYOffset;
                    stride = refYStride;
                    target = outY;
                    targetOffset = outYOffset;
                    targetStride = outYStride;
                }
                else if (plane == 1)
                {
                    factor = 1;
                    source = refU;
                    sourceOffset = refUOffset;
                    stride = refUStride;
                    target = outU;
                    targetOffset = outUOffset;
                    targetStride = outUStride;
                }
                else
                {
                    factor = 1;
                    source = refV;
                    sourceOffset = refVOffset;
                    stride = refVStride;
                    target = outV;
                    targetOffset = outVOffset;
                    targetStride = outVStride;
                }

                for (int column = 0; column < factor * YFrameWidth / 2; column++)
                {
                    // Each column's top displacement (xk, yk) blends the UL and OOL corner values,
                    // and its bottom displacement (xu, yu) blends OXX and DXX. The weights use the
                    // column midpoint 2*column+1 over twice the plane width.
                    int xk = ((factor * ZMult - 2 * column - 1) * uULmvdx + (2 * column + 1) * uOOLmvdx) / (factor * YFrameWidth);
                    int yk = ((factor * ZMult - 2 * column - 1) * uULmvdy + (2 * column + 1) * uOOLmvdy) / (factor * YFrameWidth);
                    int xu = ((factor * ZMult - 2 * column - 1) * uOXXmvdx + (2 * column + 1) * uDXXmvdx) / (factor * YFrameWidth);
                    int yu = ((factor * ZMult - 2 * column - 1) * uOXXmvdy + (2 * column + 1) * uDXXmvdy) / (factor * YFrameWidth);

                    // Per-line increments added to realAddr and uvAddr after every output sample.
                    // Both include twice the difference between the column's bottom and top
                    // displacement.
                    int mvdw = span * precision + 2 * (xu - xk);
                    int mvdh = 2 * (yu - yk);

                    int realAddr = (xk * factor << UFrameHeight) + (xu - xk) + span / 2;
                    int uvAddr = column * span * precision + (yk * factor << UFrameHeight) + (yu - yk) + span / 2;

                    for (int line = 0; line < factor * YFrameHeight / 2; line++)
                    {
                        // Operator precedence matters here: + binds tighter than >>, so the
                        // accumulators are shifted right by UFrameHeight + 2, which drops the
                        // fixed-point scale.
                        int realxk = realAddr >> UFrameHeight + 2;
                        int realyk = uvAddr >> UFrameHeight + 2;

                        // Math.Floor on a double gives floor division for negative positions too,
                        // keeping the fraction in 0..precision-1. For realxk = -3 and precision 2
                        // it gives hx = -2 and a_x_k = 1, where integer division would give -1 and
                        // a fraction of -1.
                        int hx = (int)Math.Floor((double)realxk / precision);
                        int hy = (int)Math.Floor((double)realyk / precision);

                        int a_x_k = realxk - hx * precision;
                        int a_x_u = realyk - hy * precision;

                        // Bilinear blend: a_x_k weights the hx + 1 samples and a_x_u the hy + 1
                        // samples, and the four weights sum to precision squared. Adding
                        // precision*precision/2 - 1 + rounding sets the rounding. Example with
                        // precision 2, a_x_k = 1, a_x_u = 0 and samples 10 and 11: the sum is 42 +
                        // 1 + rounding, which divided by 4 gives 10 when rounding is 0 and 11 when
                        // it is 1.
                        target[targetOffset + line * targetStride + column] = (byte)(((precision - a_x_u) * ((precision - a_x_k) * SamplePixel(hx, hy, bounds, sampleIndex, fallback, source, sourceOffset, stride)
                            + a_x_k * SamplePixel(hx + 1, hy, bounds, sampleIndex, fallback, source, sourceOffset, stride))
                            + a_x_u * ((precision - a_x_k) * SamplePixel(hx, hy + 1, bounds, sampleIndex, fallback, source, sourceOffset, stride)
                            + a_x_k * SamplePixel(hx + 1, hy + 1, bounds, sampleIndex, fallback, source, sourceOffset, stride))
                            + precision * precision / 2 - 1 + rounding) / (precision * precision));

                        realAddr += mvdw;
                        uvAddr += mvdh;
                    }
                }
            }
        }

        /// <summary>
        /// Returns one reference sample. When index equals currentGob, row and column are passed
        /// with 0 and the bounds to ClampIntByRef before indexing. Otherwise any position outside
        /// 0..bounds returns fallback[index] without reading the frame, so fallback needs an entry
        /// for every index used.
        /// </summary>
        private int SamplePixel(int row, int column, Dimensions bounds, int index, int[] fallback, byte[] frame, int offset, int stride)
        {
            if (index == currentGob)
            {
                ClampIntByRef(ref row, 0, bounds.height);
                ClampIntByRef(ref column, 0, bounds.width);

                return frame[offset + row * stride + column];
            }

            if (row < 0 || row > bounds.height || column < 0 || column > bounds.width)
                return fallback[index];

            return frame[offset + row * stride + column];
        }

        /// <summary>
        /// Mode 3 selects FilterQuarterPel and every other value selects FilterHalfPel, with mode
        /// passed on. The filters' results are ignored and 0 is returned.
        /// </summary>
        private int InterpolateRegion(byte[] source, int sourceOffset, int sourceStride, Dimensions size, byte[] target, int targetOffset, int targetStride, int mode)
        {
            if (mode == 3)
                FilterQuarterPel(source, sourceOffset, sourceStride, size, target, targetOffset, targetStride, mode);
            else
                FilterHalfPel(source, sourceOffset, sourceStride, size, target, targetOffset, targetStride, mode);

            return 0;
        }

        /// <summary>
        /// Mode 1 filters horizontally into a target of the same size. Every other mode doubles the
        /// height by writing two target rows per source row, so the target must hold 2 *
        /// size.height rows of size.width samples.
        /// </summary>
        private int FilterHalfPel(byte[] source, int sourceOffset, int sourceStride, Dimensions size, byte[] target, int targetOffset, int targetStride, int mode)
        {
            int row;
            int column;
            int inIndex = sourceOffset;
            int nextLine = inIndex + sourceStride;
            int prevLine = inIndex - sourceStride;
            int outIndex = targetOffset;
            int belowIndex = outIndex + targetStride;

            if (mode == 1)
            {
                for (row = 0; row < size.height; row++)
                {
                    for (column = 0; column < size.width; column++)
                    {
                        // Each sample is blended 3:1 with its right neighbour, with +2 for
                        // rounding: 10 and 14 give (30 + 14 + 2) >> 2 = 11. The last column has no
                        // right neighbour and is copied.
                        if (column != size.width - 1)
                            target[outIndex] = (byte)((3 * source[inIndex] + source[inIndex + 1] + 2) >> 2);
                        else
                            target[outIndex] = source[inIndex];

                        outIndex++;
                        inIndex++;
                    }

                    // Rows advance by stride rather than width, so any padding between rows is
                    // skipped in both buffers.
                    sourceOffset += sourceStride;
                    inIndex = sourceOffset;
                    targetOffset += targetStride;
                    outIndex = targetOffset;
                }

                return 0;
            }

            // Vertical doubling: the upper output row blends each sample 3:1 with the line above,
            // and the lower row blends it 3:1 with the line below. The first source row has no
            // line above, so its upper output is a copy; the last has no line below, so its lower
            // output is a copy. prevLine points before the source on row 0 but is not read there.
            for (row = 0; row < size.height; row++)
            {
                for (column = 0; column < size.width; column++)
                {
                    if (row == 0)
                    {
                        target[outIndex] = source[inIndex];
                        target[belowIndex] = (byte)((3 * source[inIndex] + source[nextLine] + 2) >> 2);
                    }
                    else if (row == size.height - 1)
                    {
                        target[outIndex] = (byte)((3 * source[inIndex] + source[prevLine] + 2) >> 2);
                        target[belowIndex] = source[inIndex];
                    }
                    else
                    {
                        target[outIndex] = (byte)((3 * source[inIndex] + source[prevLine] + 2) >> 2);
                        target[belowIndex] = (byte)((3 * source[inIndex] + source[nextLine] + 2) >> 2);
                    }

                    outIndex++;
                    belowIndex++;
                    inIndex++;
                    nextLine++;
                    prevLine++;
                }

                // The inner loop already moved every index by width, so adding stride - width
                // lands each at the start of its next row.
                inIndex += sourceStride - size.width;
                nextLine += sourceStride - size.width;
                prevLine += sourceStride - size.width;
                // The target moves two rows at a time because each pass filled both outIndex and
                // belowIndex rows.
                targetOffset += 2 * targetStride;
                outIndex = targetOffset;
                belowIndex = outIndex + targetStride;
            }

            return 0;
        }

        /// <summary>
        /// Emits two target rows per source row by walking each source row twice. A state machine
        /// starting at 1 chooses the formula, and its state carries across columns, passes and
        /// rows. Per column the first switch may write a sample, the last column remaps states 2,
        /// 6, 8 and 14, and the second switch may write to the same position again before outIndex
        /// advances, so the later write stands. Weights sum to 4 or 16, matched by &gt;&gt; 2 or
        /// &gt;&gt; 4 with half the divisor added for rounding.
        /// </summary>
        private int FilterQuarterPel(byte[] source, int sourceOffset, int sourceStride, Dimensions size, byte[] target, int targetOffset, int targetStride, int mode)
        {
            int state = 1;
            int inIndex = sourceOffset;
            int nextLine = inIndex + sourceStride;
            int outIndex = targetOffset;

            for (int row = 0; row < size.height; row++)
            {
                for (int pass = 0; pass < 2; pass++)
                {
                    for (int column = 0; column < size.width; column++)
                    {
                        switch (state)
                        {
                            case 1:
                                target[outIndex] = source[inIndex];
                                state = 2;
                                break;

                            case 3:
                                target[outIndex] = (byte)((source[inIndex - 1] + 3 * source[inIndex] + 2) >> 2);
                                state = 2;
                                break;

                            case 4:
                                target[outIndex] = (byte)((3 * source[inIndex] + source[nextLine] + 2) >> 2);
                                state = 6;
                                break;

                            case 5:
                                target[outIndex] = (byte)((source[inIndex] + 3 * source[nextLine] + 2) >> 2);
                                state = 6;
                                break;

                            case 7:
                                target[outIndex] = (byte)((3 * source[inIndex] + 9 * source[inIndex + 1] + source[nextLine] + 3 * source[nextLine + 1] + 8) >> 4);
                                state = 7;
                                break;

                            case 9:
                                target[outIndex] = (byte)((source[inIndex] + 3 * source[inIndex + 1] + 3 * source[nextLine] + 9 * source[nextLine + 1] + 8) >> 4);
                                state = 7;
                                break;

                            case 13:
                                target[outIndex] = source[inIndex];
                                state = 14;
                                break;

                            case 15:
                                target[outIndex] = (byte)((source[inIndex - 1] + 3 * source[inIndex] + 2) >> 2);
                                state = 14;
                                break;
                        }

                        if (column == size.width - 1)
                        {
                            switch (state)
                            {
                                case 2:
                                    state = 11;
                                    break;

                                case 6:
                                    state = 10;
                                    break;

                                case 8:
                                    state = 12;
                                    break;

                                case 14:
                                    state = 16;
                                    break;
                            }
                        }

                        switch (state)
                        {
                            case 2:
                                target[outIndex] = (byte)((3 * source[inIndex] + source[inIndex + 1] + 2) >> 2);
                                state = 3;
                                break;

                            case 6:
                                target[outIndex] = (byte)((9 * source[inIndex] + 3 * source[inIndex + 1] + 3 * source[nextLine] + source[nextLine + 1] + 8) >> 4);
                                state = 7;
                                break;

                            case 8:
                                target[outIndex] = (byte)((3 * source[inIndex] + source[inIndex + 1] + 9 * source[nextLine] + 3 * source[nextLine + 1] + 8) >> 4);
                                state = 9;
                                break;

                            case 10:
                                target[outIndex] = source[inIndex];
                                state = 5;
                                break;

                            case 11:
                                target[outIndex] = source[inIndex];
                                state = 4;
                                break;

                            case 12:
                                target[outIndex] = source[inIndex];
                                state = 5;
                                break;

                            case 14:
                                target[outIndex] = (byte)((3 * source[inIndex] + source[inIndex + 1] + 2) >> 2);
                                state = 15;
                                break;
                        }

                        outIndex++;
                        inIndex++;
                        nextLine++;
                    }

                    // After a pass the target moves down one row while the source indices return
                    // to the same row start, so the second pass reads that source row again.
                    targetOffset += targetStride;
                    outIndex = targetOffset;
                    inIndex = sourceOffset;
                    nextLine = sourceOffset + sourceStride;
                }

                // The source advances only after both passes; outIndex already points at the next
                // free target row.
                sourceOffset += sourceStride;
                inIndex = sourceOffset;
                nextLine = sourceOffset + sourceStride;
                outIndex = targetOffset;
            }

            return 0;
        }

        /// <summary>
        /// Zeroes count bytes starting at offset. A count of zero or less writes nothing, and 0 is
        /// returned in every case.
        /// </summary>
        private int ClearBuffer(byte[] buffer, int offset, int count)
        {
            int pos = 0;

            while (pos < count)
            {
                buffer[offset + pos] = 0;
                ++pos;
            }

            return 0;
        }

        /// <summary>
        /// Writes value into count bytes starting at offset, with the same range behaviour as
        /// ClearBuffer.
        /// </summary>
        public int FillBytes2(byte value, byte[] buffer, int offset, int count)
        {
            int iter;

            for (iter = 0; iter < count; ++iter)
            {
                buffer[offset + iter] = value;
            }

            return 0;
        }

        private void Increment(ref int value)
        {
            value = value + 1;
        }

        /// <summary>
        /// Looks for a 17-bit start code of value 1 (sixteen zeros then a one), either at the
        /// current position or after the bits up to the next byte boundary, and consumes it. When
        /// neither matches it returns 0 and has consumed nothing, since only peeks were made.
        /// Otherwise it returns 1, even when a group number above 30 stops the parse early.
        /// </summary>
        private int ParseGobHeader()
        {
            uint startCode;
            uint alignedStartCode;
            // Bits left to the next byte boundary, from 1 to 8. Position 13 gives 8 - 5 = 3, and
            // an already aligned position gives 8, so the aligned peek then reaches a full byte
            // further.
            int alignment = 8 - (BitStream.GetBitPosition() & 7);

            startCode = BitStream.PeekBits(17);
            // This longer peek equals 1 only when the skipped alignment bits are all zero and the
            // start code follows right after them.
            alignedStartCode = BitStream.PeekBits(17 + alignment);

            if (startCode == 1)
            {
                BitStream.SkipBits(17);
            }
            else if (alignedStartCode == 1)
            {
                BitStream.SkipBits(17 + alignment);
            }
            else
            {
                return 0;
            }

            VideoSeq.VideoPicture.GobNumber = (int)BitStream.ReadBits(5);
            // Group numbers above 30 end the parse before the remaining fields, so GSBI, GFID and
            // PicQuant keep whatever values they held.
            if (VideoSeq.VideoPicture.GobNumber > 30)
                return 1;

            // GSBI is present only when CPM is nonzero, which shifts the bit position of GFID and
            // PicQuant.
            if (VideoSeq.VideoPicture.CPM != 0)
                VideoSeq.VideoPicture.GSBI = (int)BitStream.ReadBits(2);

            VideoSeq.VideoPicture.GFID = (int)BitStream.ReadBits(2);
            VideoSeq.VideoPicture.PicQuant = (int)BitStream.ReadBits(5);

            return 1;
        }
    }
}
