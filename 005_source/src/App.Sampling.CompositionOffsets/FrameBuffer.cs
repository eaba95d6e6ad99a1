/*
 * Holds one picture as three sbyte planes: luma plus two chroma planes at half width and half
 * height, each surrounded by a border of 64 luma or 32 chroma samples. Decoded 8x8 coefficient
 * blocks become samples in two passes. TransformRows rewrites each block in place, then a column
 * pass either writes the result (PutColumns, for whole macroblocks) or adds it to the samples
 * already in the plane (AddColumns, for single blocks). FilterMacroblockEdges copies the current
 * edge samples outward into the border. Samples are 0..255 kept in sbyte bits, read back with &
 * 0xFF and written through Clamp.
 */
using System;
using Codec.Dsp;

namespace App.Sampling.CompositionOffsets
{
    internal struct FrameBuffer
    {
        private int width;
        private int height;
        /// <summary>
        /// Picture size in 16x16 macroblocks, rounded up: 176x144 gives 11 columns and 9 rows.
        /// </summary>
        private int macroblockColumns;
        private int macroblockRows;
        /// <summary>
        /// Luma row length is 16 per macroblock column plus 64 border samples on each side; chroma
        /// rows use half of it.
        /// </summary>
        private int yStride;
        private int paddedHeight;
        private sbyte[] yPlane;
        private sbyte[] uPlane;
        private sbyte[] vPlane;
        /// <summary>
        /// Index of the first visible sample in each plane, just past the top and left border.
        /// </summary>
        private int yOffset;
        private int uOffset;
        private int vOffset;

        /// <summary>
        /// Example for 176x144: yStride 304, paddedHeight 272, chroma stride 152 and chroma height
        /// 136, so the luma plane holds 304*273+64 = 83056 samples.
        /// </summary>
        public FrameBuffer(int width, int height)
        {
            this.width = width;
            this.height = height;
            macroblockColumns = (width + 15) / 16;
            macroblockRows = (height + 15) / 16;
            yStride = 16 * macroblockColumns + 128;
            paddedHeight = 16 * macroblockRows + 128;
            int chromaStride = yStride / 2;
            int chromaHeight = paddedHeight / 2;
            yPlane = new sbyte[yStride * (paddedHeight + 1) + 64];
            uPlane = new sbyte[chromaStride * chromaHeight + 64];
            vPlane = new sbyte[chromaStride * chromaHeight + 64];
            // Skips 64 border rows and 64 border columns: 304*64+64 = 19520 for a 304 stride; the
            // chroma origins skip 32 rows and 32 columns.
            yOffset = yStride * 64 + 64;
            uOffset = chromaStride * 32 + 32;
            vOffset = chromaStride * 32 + 32;
        }

        internal int Width()
        {
            return width;
        }

        internal int Height()
        {
            return height;
        }

        internal int YStride()
        {
            return yStride;
        }

        /// <summary>
        /// Returns the plane array itself, so writes through it change this buffer; a copy of this
        /// struct also shares the same three arrays.
        /// </summary>
        internal sbyte[] YPlane()
        {
            return yPlane;
        }

        internal sbyte[] UPlane()
        {
            return uPlane;
        }

        internal sbyte[] VPlane()
        {
            return vPlane;
        }

        internal int YOffset()
        {
            return yOffset;
        }

        internal int UOffset()
        {
            return uOffset;
        }

        internal int VOffset()
        {
            return vOffset;
        }

        /// <summary>
        /// Replicates edge samples into the border of each plane: rows above the picture copy the
        /// first row, rows below copy the last row, and every row's left and right border take its
        /// first and last sample. It only reads the picture area, so border values reflect the
        /// picture as it stands when this runs.
        /// </summary>
        public void FilterMacroblockEdges(int stride, int reserved, int width, int height, int codecVersion)
        {
            int chromaStride = stride / 2;
            // Starts at the top-left corner of the luma border, 64 rows up and 64 columns left of
            // the origin.
            int dst = yOffset - (64 + 64 * stride);
            int src = yOffset;
            // For these codec versions the extent is rounded up to whole macroblocks, e.g. a width
            // of 170 becomes 176.
            if (codecVersion == 0 || codecVersion >= 18)
            {
                width = (width + 15) & -16;
                height = (height + 15) & -16;
            }
            int chromaWidth = width / 2;

            // Top border: 64 copies of the first picture row, with its left and right ends
            // widened.
            for (int row = 0; row < 64; row++)
            {
                ArrayFactory.Fill(yPlane, dst, dst + 64, yPlane[src]);
                Array.Copy(yPlane, src, yPlane, dst + 64, width);
                // The right border is the last 64 samples of the stride row, which sits right
                // after the copied samples only when stride equals width + 128, as with a rounded
                // width of 176 and stride 304.
                ArrayFactory.Fill(yPlane, dst + stride - 64, dst + stride, yPlane[src + width - 1]);
                dst += stride;
            }
            // Picture rows already hold their samples, so only the side borders are filled; src
            // walks down with dst.
            for (int row = 0; row < height; row++)
            {
                ArrayFactory.Fill(yPlane, dst, dst + 64, yPlane[src]);
                ArrayFactory.Fill(yPlane, dst + stride - 64, dst + stride, yPlane[src + width - 1]);
                dst += stride;
                src += stride;
            }
            // The loop leaves src one row past the picture, so it steps back to the last row
            // before it is replicated downwards.
            src -= stride;
            for (int row = 0; row < 64; row++)
            {
                ArrayFactory.Fill(yPlane, dst, dst + 64, yPlane[src]);
                Array.Copy(yPlane, src, yPlane, dst + 64, width);
                ArrayFactory.Fill(yPlane, dst + stride - 64, dst + stride, yPlane[src + width - 1]);
                dst += stride;
            }

            // The chroma planes repeat the same three passes with a 32-sample border and half the
            // width and height.
            dst = uOffset - (32 + 32 * chromaStride);
            src = uOffset;
            for (int row = 0; row < 32; row++)
            {
                ArrayFactory.Fill(uPlane, dst, dst + 32, uPlane[src]);
                Array.Copy(uPlane, src, uPlane, dst + 32, chromaWidth);
                ArrayFactory.Fill(uPlane, dst + chromaStride - 32, dst + chromaStride, uPlane[src + chromaWidth - 1]);
                dst += chromaStride;
            }
            for (int row = 0; row < height / 2; row++)
            {
                ArrayFactory.Fill(uPlane, dst, dst + 32, uPlane[src]);
                ArrayFactory.Fill(uPlane, dst + chromaStride - 32, dst + chromaStride, uPlane[src + chromaWidth - 1]);
                dst += chromaStride;
                src += chromaStride;
            }
            src -= chromaStride;
            for (int row = 0; row < 32; row++)
            {
                ArrayFactory.Fill(uPlane, dst, dst + 32, uPlane[src]);
                Array.Copy(uPlane, src, uPlane, dst + 32, chromaWidth);
                ArrayFactory.Fill(uPlane, dst + chromaStride - 32, dst + chromaStride, uPlane[src + chromaWidth - 1]);
                dst += chromaStride;
            }

            // Same passes for the V plane.
            dst = vOffset - (32 + 32 * chromaStride);
            src = vOffset;
            for (int row = 0; row < 32; row++)
            {
                ArrayFactory.Fill(vPlane, dst, dst + 32, vPlane[src]);
                Array.Copy(vPlane, src, vPlane, dst + 32, chromaWidth);
                ArrayFactory.Fill(vPlane, dst + chromaStride - 32, dst + chromaStride, vPlane[src + chromaWidth - 1]);
                dst += chromaStride;
            }
            for (int row = 0; row < height / 2; row++)
            {
                ArrayFactory.Fill(vPlane, dst, dst + 32, vPlane[src]);
                ArrayFactory.Fill(vPlane, dst + chromaStride - 32, dst + chromaStride, vPlane[src + chromaWidth - 1]);
                dst += chromaStride;
                src += chromaStride;
            }
            src -= chromaStride;
            for (int row = 0; row < 32; row++)
            {
                ArrayFactory.Fill(vPlane, dst, dst + 32, vPlane[src]);
                Array.Copy(vPlane, src, vPlane, dst + 32, chromaWidth);
                ArrayFactory.Fill(vPlane, dst + chromaStride - 32, dst + chromaStride, vPlane[src + chromaWidth - 1]);
                dst += chromaStride;
            }
        }

        /// <summary>
        /// Copies a linear run of width*height luma samples and a quarter of that for each chroma
        /// plane, starting at both buffers' origins without stepping by stride, so sample positions
        /// match only when both buffers share the same strides. For 176x144 that is 25344 luma and
        /// 6336 chroma samples per plane.
        /// </summary>
        public void CopyFrom(FrameBuffer source, int width, int height)
        {
            Array.Copy(source.yPlane, source.yOffset, yPlane, yOffset, width * height);
            Array.Copy(source.uPlane, source.uOffset, uPlane, uOffset, width * height / 4);
            Array.Copy(source.vPlane, source.vOffset, vPlane, vOffset, width * height / 4);
        }

        /// <summary>
        /// Fills a rows x width area of luma from the origin with one value, and rows/2 x width/2
        /// of each chroma plane at half the given stride. An odd row count loses its last chroma
        /// row to integer division.
        /// </summary>
        public void FillPredictionBlocks(int width, int rows, int stride, int reserved, sbyte yValue, sbyte uValue, sbyte vValue)
        {
            int position = yOffset;
            for (int row = 0; row < rows; row++)
            {
                ArrayFactory.Fill(yPlane, position, position + width, yValue);
                position += stride;
            }
            position = uOffset;
            for (int row = 0; row < rows / 2; row++)
            {
                ArrayFactory.Fill(uPlane, position, position + width / 2, uValue);
                position += stride / 2;
            }
            position = vOffset;
            for (int row = 0; row < rows / 2; row++)
            {
                ArrayFactory.Fill(vPlane, position, position + width / 2, vValue);
                position += stride / 2;
            }
        }

        /// <summary>
        /// Inverse-transforms the six blocks of one macroblock and writes them over the picture.
        /// Blocks 0..3 are the luma quarters in the order top-left, top-right, lower-left,
        /// lower-right; 4 is U and 5 is V. The array needs at least six blocks of 64 entries each,
        /// and the blocks are rewritten in place.
        /// </summary>
        internal void ReconstructMacroblock(short[][] blocks, int macroblockX, int macroblockY, bool interlaced)
        {
            // The row pass must run on every block before the column pass reads it, and running it
            // twice on the same block transforms it again.
            TransformRows(blocks[0]);
            TransformRows(blocks[1]);
            TransformRows(blocks[2]);
            TransformRows(blocks[3]);
            TransformRows(blocks[4]);
            TransformRows(blocks[5]);
            int stride = yStride;
            int chromaStride = stride / 2;
            // Without interlacing the lower luma blocks start 8 rows down. With interlacing they
            // start one row down and every luma block steps two rows at a time, so blocks 0 and 1
            // fill the even lines and blocks 2 and 3 the odd lines of the 16 rows.
            int lowerOffset = stride * 8;
            if (interlaced)
            {
                lowerOffset = stride;
                stride *= 2;
            }
            // Uses yStride rather than the possibly doubled stride: for macroblock (2,1) this is
            // yOffset + 16*yStride + 32, and the chroma bases add 8*chromaStride + 16.
            int lumaBase = yOffset + (macroblockY << 4) * yStride + (macroblockX << 4);
            int uBase = uOffset + (macroblockY << 3) * chromaStride + (macroblockX << 3);
            int vBase = vOffset + (macroblockY << 3) * chromaStride + (macroblockX << 3);
            PutColumns(blocks[0], yPlane, lumaBase, stride);
            PutColumns(blocks[1], yPlane, lumaBase + 8, stride);
            PutColumns(blocks[2], yPlane, lumaBase + lowerOffset, stride);
            PutColumns(blocks[3], yPlane, lumaBase + 8 + lowerOffset, stride);
            PutColumns(blocks[4], uPlane, uBase, chromaStride);
            PutColumns(blocks[5], vPlane, vBase, chromaStride);
        }

        /// <summary>
        /// Inverse-transforms one block and adds it to the samples already in the plane at its
        /// position in the macroblock; blockIndex uses the same 0..5 layout as
        /// ReconstructMacroblock.
        /// </summary>
        internal void ReconstructBlock(short[] block, int blockIndex, int macroblockX, int macroblockY, bool interlaced)
        {
            // The block is rewritten in place before the switch, even when blockIndex matches no
            // case.
            TransformRows(block);
            int stride = yStride;
            int chromaStride = stride / 2;
            // Computed before the stride is doubled, so it always counts whole picture rows.
            int lumaBase = yOffset + (macroblockY << 4) * stride + (macroblockX << 4);
            if (interlaced)
            {
                stride *= 2;
            }
            switch (blockIndex)
            {
            case 0:
                AddColumns(block, yPlane, lumaBase, stride);
                return;
            case 1:
                AddColumns(block, yPlane, lumaBase + 8, stride);
                return;
            case 2:
                // In interlaced mode the lower blocks begin on the next picture row, because the
                // doubled stride interleaves them with blocks 0 and 1.
                if (interlaced)
                {
                    AddColumns(block, yPlane, lumaBase + yStride, stride);
                }
                else
                {
                    AddColumns(block, yPlane, lumaBase + 8 * stride, stride);
                }
                return;
            case 3:
                if (interlaced)
                {
                    AddColumns(block, yPlane, lumaBase + yStride + 8, stride);
                }
                else
                {
                    AddColumns(block, yPlane, lumaBase + 8 * stride + 8, stride);
                }
                return;
            case 4:
                // Chroma blocks are never interlaced: they use the undoubled chroma stride and an
                // 8x8 position.
                AddColumns(block, uPlane, uOffset + (macroblockY << 3) * chromaStride + (macroblockX << 3), chromaStride);
                return;
            case 5:
                AddColumns(block, vPlane, vOffset + (macroblockY << 3) * chromaStride + (macroblockX << 3), chromaStride);
                return;
            default:
                return;
            }
        }

        /// <summary>
        /// Saturates a value to 0..255 and returns it in sbyte form. 200 comes back as -56, which
        /// reads as 200 through &amp; 0xFF; -5 gives 0; 300 gives -1, whose bits read as 255.
        /// </summary>
        private static sbyte Clamp(int value)
        {
            // True exactly for 0..255, which only needs reinterpreting as sbyte.
            if ((value & 0xFF) == value)
            {
                return (sbyte)value;
            }
            if (value < 1)
            {
                return 0;
            }
            if (value > 255)
            {
                return -1;
            }
            return (sbyte)value;
        }

        /// <summary>
        /// Column pass of the inverse transform: for each of the 8 columns it reads the eight
        /// row-pass results and stores eight clamped samples down the plane, replacing what was
        /// there.
        /// </summary>
        private void PutColumns(short[] block, sbyte[] plane, int offset, int stride)
        {
            for (int column = 0; column < 8; column++)
            {
                int position = offset + column;
                // Row k of the column sits at column + 8*k. Row 4 is pre-scaled by 2^8 like row 0,
                // so both can be added directly.
                int x1 = block[column + 32] << 8;
                int x2 = block[column + 48];
                int x3 = block[column + 16];
                int x4 = block[column + 8];
                int x5 = block[column + 56];
                int x6 = block[column + 40];
                int x7 = block[column + 24];
                // When only row 0 is non-zero, the whole column is one value, divided by 64 with
                // rounding: a row-pass value of 40 gives (40+32)>>6 = 1.
                if ((x1 | x2 | x3 | x4 | x5 | x6 | x7) == 0)
                {
                    sbyte value = Clamp((block[column] + 32) >> 6);
                    for (int row = 0; row < 8; row++)
                    {
                        plane[position + stride * row] = value;
                    }
                    continue;
                }
                // 8192 is half of 2^14, so the final >> 14 rounds to nearest instead of
                // truncating.
                int x0 = (block[column] << 8) + 8192;
                // Adding 4 before >> 3 rounds each product to the nearest eighth, which keeps the
                // intermediates small before the next stage adds them together.
                int x8 = 565 * (x4 + x5) + 4;
                x4 = (x8 + 2276 * x4) >> 3;
                x5 = (x8 - 3406 * x5) >> 3;
                x8 = 2408 * (x6 + x7) + 4;
                x6 = (x8 - 799 * x6) >> 3;
                x7 = (x8 - 4017 * x7) >> 3;
                x8 = x0 + x1;
                x0 -= x1;
                x1 = 1108 * (x3 + x2) + 4;
                x2 = (x1 - 3784 * x2) >> 3;
                x3 = (x1 + 1568 * x3) >> 3;
                x1 = x4 + x6;
                x4 -= x6;
                x6 = x5 + x7;
                x5 -= x7;
                x7 = x8 + x3;
                x8 -= x3;
                x3 = x0 + x2;
                x0 -= x2;
                // Fixed-point multiply by 181/256, with 128 added to round the result.
                x2 = (181 * (x4 + x5) + 128) >> 8;
                x4 = (181 * (x4 - x5) + 128) >> 8;
                // Outputs come in mirrored pairs: row r and row 7-r use the sum and the difference
                // of the same two terms.
                plane[position] = Clamp((x7 + x1) >> 14);
                plane[position + stride] = Clamp((x3 + x2) >> 14);
                plane[position + stride * 2] = Clamp((x0 + x4) >> 14);
                plane[position + stride * 3] = Clamp((x8 + x6) >> 14);
                plane[position + stride * 4] = Clamp((x8 - x6) >> 14);
                plane[position + stride * 5] = Clamp((x0 - x4) >> 14);
                plane[position + stride * 6] = Clamp((x3 - x2) >> 14);
                plane[position + stride * 7] = Clamp((x7 - x1) >> 14);
            }
        }

        /// <summary>
        /// Same column pass as PutColumns, but each result is added to the existing sample and the
        /// sum is clamped, so the plane must already hold the prediction.
        /// </summary>
        private void AddColumns(short[] block, sbyte[] plane, int offset, int stride)
        {
            for (int column = 0; column < 8; column++)
            {
                int position = offset + column;
                int x1 = block[column + 32] << 8;
                int x2 = block[column + 48];
                int x3 = block[column + 16];
                int x4 = block[column + 8];
                int x5 = block[column + 56];
                int x6 = block[column + 40];
                int x7 = block[column + 24];
                if ((x1 | x2 | x3 | x4 | x5 | x6 | x7) == 0)
                {
                    // A DC-only column adds one offset to all eight samples; a DC of 40 adds 1.
                    int dc = (block[column] + 32) >> 6;
                    for (int row = 0; row < 8; row++)
                    {
                        int target = position + stride * row;
                        // The stored sbyte is widened back to 0..255 before the addition, so 200
                        // plus a DC of 60 saturates at 255.
                        plane[target] = Clamp((plane[target] & 0xFF) + dc);
                    }
                    continue;
                }
                int x0 = (block[column] << 8) + 8192;
                int x8 = 565 * (x4 + x5) + 4;
                x4 = (x8 + 2276 * x4) >> 3;
                x5 = (x8 - 3406 * x5) >> 3;
                x8 = 2408 * (x6 + x7) + 4;
                x6 = (x8 - 799 * x6) >> 3;
                x7 = (x8 - 4017 * x7) >> 3;
                x8 = x0 + x1;
                x0 -= x1;
                x1 = 1108 * (x3 + x2) + 4;
                x2 = (x1 - 3784 * x2) >> 3;
                x3 = (x1 + 1568 * x3) >> 3;
                x1 = x4 + x6;
                x4 -= x6;
                x6 = x5 + x7;
                x5 -= x7;
                x7 = x8 + x3;
                x8 -= x3;
                x3 = x0 + x2;
                x0 -= x2;
                x2 = (181 * (x4 + x5) + 128) >> 8;
                x4 = (181 * (x4 - x5) + 128) >> 8;
                plane[position] = Clamp((plane[position] & 0xFF) + ((x7 + x1) >> 14));
                plane[position + stride] = Clamp((plane[position + stride] & 0xFF) + ((x3 + x2) >> 14));
                plane[position + stride * 2] = Clamp((plane[position + stride * 2] & 0xFF) + ((x0 + x4) >> 14));
                plane[position + stride * 3] = Clamp((plane[position + stride * 3] & 0xFF) + ((x8 + x6) >> 14));
                plane[position + stride * 4] = Clamp((plane[position + stride * 4] & 0xFF) + ((x8 - x6) >> 14));
                plane[position + stride * 5] = Clamp((plane[position + stride * 5] & 0xFF) + ((x0 - x4) >> 14));
                plane[position + stride * 6] = Clamp((plane[position + stride * 6] & 0xFF) + ((x3 - x2) >> 14));
                plane[position + stride * 7] = Clamp((plane[position + stride * 7] & 0xFF) + ((x7 - x1) >> 14));
            }
        }

        /// <summary>
        /// Row pass of the inverse transform, in place over the 64-entry block. Each row of 8
        /// coefficients becomes 8 values scaled for the column pass.
        /// </summary>
        private void TransformRows(short[] block)
        {
            for (int row = 0; row < 8; row++)
            {
                int start = row << 3;
                // Row 4 and row 0 are scaled by 2^11 so the later >> 8 leaves a net factor of 8.
                int x1 = block[start + 4] << 11;
                int x2 = block[start + 6];
                int x3 = block[start + 2];
                int x4 = block[start + 1];
                int x5 = block[start + 7];
                int x6 = block[start + 5];
                int x7 = block[start + 3];
                // The DC-only shortcut gives exactly what the full path would: DC 5 becomes 40 in
                // all eight entries, because the 128 rounding term never carries past the shift.
                if ((x1 | x2 | x3 | x4 | x5 | x6 | x7) == 0)
                {
                    short value = (short)(block[start] << 3);
                    for (int i = 0; i < 8; i++)
                    {
                        block[start + i] = value;
                    }
                    continue;
                }
                int x0 = (block[start] << 11) + 128;
                int x8 = 565 * (x4 + x5);
                x4 = x8 + 2276 * x4;
                x5 = x8 - 3406 * x5;
                x8 = 2408 * (x6 + x7);
                x6 = x8 - 799 * x6;
                x7 = x8 - 4017 * x7;
                x8 = x0 + x1;
                x0 -= x1;
                x1 = 1108 * (x3 + x2);
                x2 = x1 - 3784 * x2;
                x3 = x1 + 1568 * x3;
                x1 = x4 + x6;
                x4 -= x6;
                x6 = x5 + x7;
                x5 -= x7;
                x7 = x8 + x3;
                x8 -= x3;
                x3 = x0 + x2;
                x0 -= x2;
                x2 = (181 * (x4 + x5) + 128) >> 8;
                x4 = (181 * (x4 - x5) + 128) >> 8;
                // Results are narrowed to short when they are stored back into the block.
                block[start] = (short)((x7 + x1) >> 8);
                block[start + 1] = (short)((x3 + x2) >> 8);
                block[start + 2] = (short)((x0 + x4) >> 8);
                block[start + 3] = (short)((x8 + x6) >> 8);
                block[start + 4] = (short)((x8 - x6) >> 8);
                block[start + 5] = (short)((x0 - x4) >> 8);
                block[start + 6] = (short)((x3 - x2) >> 8);
                block[start + 7] = (short)((x7 - x1) >> 8);
            }
        }
    }
}
