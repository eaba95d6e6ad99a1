/*
 * Smooths the 8-pixel block boundaries of a frame's luma and chroma planes in place, then can
 * shift luma brightness. ReconstructMacroblock walks the block grid and calls FilterHorizontalEdge
 * or FilterVerticalEdge for each edge. Each of those loads eight 10-sample lines that cross the
 * edge, using LoadColumnSamples or LoadRowSamples, and hands each line to FilterSamples, which
 * writes results back to the plane through the gathered indices. The two lookup tables are built
 * once in the constructor, and three 10-element scratch arrays are reused by every call, so an
 * instance keeps state between calls and cannot filter two frames at the same time. Pixels are
 * unsigned bytes held in sbyte arrays, and every read masks with 0xff to get a value in 0..255.
 */
namespace App.Sampling.CompositionOffsets
{
    using System;
    using App.Sampling.SampleSizes;

    internal sealed class LoopFilter
    {
        /// <summary>
        /// Maps a difference d in -255..255, stored at index d + 255, to 1 when |d| is at most 1
        /// and to 0 otherwise. FilterSamples sums it over neighbouring gaps to count near-flat
        /// steps.
        /// </summary>
        private sbyte[] smallStepTable = new sbyte[0x1ff];
        /// <summary>
        /// Holds |d| for d in -255..255 at index d + 255. Magnitudes above 127 do not fit an sbyte,
        /// so readers mask with 0xff; for example, d = -200 is stored as -56 and read back as 200.
        /// </summary>
        private sbyte[] absoluteTable = new sbyte[0x1ff];
        /// <summary>
        /// Scratch line of ten pixel values, filled by a Load method right before each
        /// FilterSamples call. Positions 4 and 5 lie on either side of the edge being filtered.
        /// </summary>
        private readonly int[] samples = new int[10];
        /// <summary>
        /// Plane index of each entry in samples, so FilterSamples can write filtered values back to
        /// the right pixels.
        /// </summary>
        private readonly int[] sampleIndices = new int[10];
        /// <summary>
        /// Strong-mode flags: entry k marks a large step between samples k and k+1 of the current
        /// line.
        /// </summary>
        private readonly int[] edgeFlags = new int[10];

        public LoopFilter()
        {
            this.BuildTables();
        }

        private void BuildTables()
        {
            int a;
            for (a = -255; a <= 255; a++)
            {
                this.smallStepTable[a + 0xff] = 0;
                // Only a = -1, 0 and 1 fall through to the assignment of 1; every larger magnitude
                // hits continue and keeps the 0 set above.
                if (a > 0)
                {
                    if (Math.Abs(a) >= 2)
                    {
                        continue;
                    }
                }
                else if (Math.Abs(-a) >= 2)
                {
                    continue;
                }
                this.smallStepTable[a + 0xff] = 1;
            }
            for (a = -255; a <= 255; a++)
            {
                this.absoluteTable[a + 0xff] = (sbyte) ((a <= 0) ? -a : a);
            }
        }

        /// <summary>
        /// Filters luma when bit 0x4 of flags is set and chroma when bit 0x8 is set; bits 0x40 and
        /// 0x20 pick the strong path for luma and chroma. columns and rows count 16x16 macroblocks.
        /// Each macroblock's Band comes from transformers[row * transformerStride + column] and
        /// serves as the quantizer threshold. Edges in block row 0 and block column 0 are never
        /// filtered, so the outer frame border is left unchanged.
        /// </summary>
        public void ReconstructMacroblock(FrameBuffer frame, FrameTransformer[] transformers, int columns, int rows, int transformerStride, int flags, int brightness, long frameIndex, bool reserved)
        {
            int lumaStride = frame.YStride();
            // Chroma planes are half width, so their stride is half the luma stride, using integer
            // division.
            int chromaStride = lumaStride / 2;
            bool strong = (flags & 0x40) != 0;
            sbyte[] yPlane = frame.YPlane();
            sbyte[] uPlane = frame.UPlane();
            sbyte[] vPlane = frame.VPlane();
            int yOffset = frame.YOffset();
            int uOffset = frame.UOffset();
            int vOffset = frame.VOffset();
            if ((flags & 4) != 0)
            {
                // Luma uses 8x8 blocks, two per macroblock side, so block (row, column) belongs to
                // macroblock (row/2, column/2). Starting at block row 1 keeps the five rows read
                // above each horizontal edge below yOffset + 8 rows, so they stay inside the
                // plane.
                for (int row = 1; row < (rows * 2); row++)
                {
                    for (int column = 0; column < (columns * 2); column++)
                    {
                        int band = transformers[((row / 2) * transformerStride) + (column / 2)].Band;
                        this.FilterHorizontalEdge(yPlane, (yOffset + ((row * 8) * lumaStride)) + (column * 8), lumaStride, band, strong);
                        // The vertical edges of block row row-1 are filtered right after the
                        // horizontal edge at the same column below them, so the vertical pass
                        // trails one block row behind. The band used is the macroblock of the
                        // current block row.
                        if (column > 0)
                        {
                            this.FilterVerticalEdge(yPlane, (yOffset + (((row - 1) * 8) * lumaStride)) + (column * 8), lumaStride, band, strong);
                        }
                    }
                }
                // The interleaved loop reaches vertical edges only up to block row 2*rows-2, so
                // this pass handles the last block row. Example: with columns 2 and rows 1, the
                // grid is 4x2 blocks. The main loop filters four horizontal edges at y 8 and three
                // vertical edges in block row 0, at x 8, 16 and 24; this loop filters the three in
                // block row 1.
                for (int column = 1; column < (columns * 2); column++)
                {
                    this.FilterVerticalEdge(yPlane, (yOffset + ((((rows * 2) - 1) * 8) * lumaStride)) + (column * 8), lumaStride, transformers[((rows - 1) * transformerStride) + (column / 2)].Band, strong);
                }
            }
            if ((flags & 8) != 0)
            {
                // Chroma replaces strong with its own bit, so luma and chroma can take different
                // paths within one call.
                strong = (flags & 0x20) != 0;
                // There is one 8x8 chroma block per macroblock, so block and macroblock indices
                // coincide. U and V share each band, edge position and mode.
                for (int row = 1; row < rows; row++)
                {
                    for (int column = 0; column < columns; column++)
                    {
                        int band = transformers[(row * transformerStride) + column].Band;
                        this.FilterHorizontalEdge(uPlane, (uOffset + ((row * 8) * chromaStride)) + (column * 8), chromaStride, band, strong);
                        this.FilterHorizontalEdge(vPlane, (vOffset + ((row * 8) * chromaStride)) + (column * 8), chromaStride, band, strong);
                    }
                }
                // Vertical chroma edges run only after every horizontal chroma edge, unlike the
                // interleaved luma order.
                for (int row = 0; row < rows; row++)
                {
                    for (int column = 1; column < columns; column++)
                    {
                        int band = transformers[(row * transformerStride) + column].Band;
                        this.FilterVerticalEdge(uPlane, (uOffset + ((row * 8) * chromaStride)) + (column * 8), chromaStride, band, strong);
                        this.FilterVerticalEdge(vPlane, (vOffset + ((row * 8) * chromaStride)) + (column * 8), chromaStride, band, strong);
                    }
                }
            }
            if ((flags & 0x10) != 0)
            {
                this.ApplyPostProcessing(yPlane, yOffset, yPlane, yOffset, lumaStride, columns * 0x10, rows * 0x10, ((int) frameIndex) % 3);
            }
            // A zero amount skips the full pass over the luma region.
            if (brightness != 0)
            {
                this.AdjustBrightness(yPlane, yOffset, lumaStride, columns * 0x10, rows * 0x10, brightness);
            }
        }

        /// <summary>
        /// Gathers ten stacked pixels in column offset + column, from five rows above offset to
        /// four rows below it, so the horizontal edge lies between values[4] and values[5]. The
        /// caller must keep offset - 5*stride and offset + 4*stride + column inside the plane. Each
        /// element index is also stored in indices for write-back.
        /// </summary>
        private void LoadColumnSamples(int[] values, int[] indices, int column, sbyte[] plane, int offset, int stride)
        {
            values[0] = plane[indices[0] = ((offset - (5 * stride)) + column)] & 0xff;
            values[1] = plane[indices[1] = ((offset - (4 * stride)) + column)] & 0xff;
            values[2] = plane[indices[2] = ((offset - (3 * stride)) + column)] & 0xff;
            values[3] = plane[indices[3] = ((offset - (2 * stride)) + column)] & 0xff;
            values[4] = plane[indices[4] = ((offset - stride) + column)] & 0xff;
            values[5] = plane[indices[5] = offset + column] & 0xff;
            values[6] = plane[indices[6] = ((offset + stride) + column)] & 0xff;
            values[7] = plane[indices[7] = ((offset + (2 * stride)) + column)] & 0xff;
            values[8] = plane[indices[8] = ((offset + (3 * stride)) + column)] & 0xff;
            values[9] = plane[indices[9] = ((offset + (4 * stride)) + column)] & 0xff;
        }

        /// <summary>
        /// Gathers ten pixels along row `row`, from five left of offset to four right of it, so the
        /// vertical edge lies between values[4] and values[5], which are offset-1 and offset on
        /// that row.
        /// </summary>
        private void LoadRowSamples(int[] values, int[] indices, int row, sbyte[] plane, int offset, int stride)
        {
            values[0] = plane[indices[0] = (offset + (row * stride)) - 5] & 0xff;
            values[1] = plane[indices[1] = (offset + (row * stride)) - 4] & 0xff;
            values[2] = plane[indices[2] = (offset + (row * stride)) - 3] & 0xff;
            values[3] = plane[indices[3] = (offset + (row * stride)) - 2] & 0xff;
            values[4] = plane[indices[4] = (offset + (row * stride)) - 1] & 0xff;
            values[5] = plane[indices[5] = offset + (row * stride)] & 0xff;
            values[6] = plane[indices[6] = (offset + (row * stride)) + 1] & 0xff;
            values[7] = plane[indices[7] = (offset + (row * stride)) + 2] & 0xff;
            values[8] = plane[indices[8] = (offset + (row * stride)) + 3] & 0xff;
            values[9] = plane[indices[9] = (offset + (row * stride)) + 4] & 0xff;
        }

        /// <summary>
        /// Zero yields -1. In FilterSamples this only happens when the minimum it multiplies is
        /// also 0, so the product is 0 either way.
        /// </summary>
        private static int Sign(int value)
        {
            return ((value > 0) ? 1 : -1);
        }

        /// <summary>
        /// Picks a mode by counting the gaps among values[0..8] whose magnitude is at most 1. Fewer
        /// than 6 near-flat gaps select the default path: it trims the step across the edge and, in
        /// strong mode, smooths the line by per-gap flags. Six or more select the flat path, a wide
        /// low-pass over values[1..8]. Every result is computed from the values snapshot, not from
        /// pixels already rewritten in the plane during this call.
        /// </summary>
        private void FilterSamples(int[] values, int[] indices, sbyte[] plane, int quantizer, bool strong)
        {
            int count = 0;
            count += this.smallStepTable[((values[0] - values[1]) + 0xff)] & 0xff;
            count += this.smallStepTable[((values[1] - values[2]) + 0xff)] & 0xff;
            count += this.smallStepTable[((values[2] - values[3]) + 0xff)] & 0xff;
            count += this.smallStepTable[((values[3] - values[4]) + 0xff)] & 0xff;
            count += this.smallStepTable[((values[4] - values[5]) + 0xff)] & 0xff;
            count += this.smallStepTable[((values[5] - values[6]) + 0xff)] & 0xff;
            count += this.smallStepTable[((values[6] - values[7]) + 0xff)] & 0xff;
            count += this.smallStepTable[((values[7] - values[8]) + 0xff)] & 0xff;
            if (count < 6)
            {
                // The step across the edge, |values[4] - values[5]|, is trimmed only when it is
                // below quantizer; otherwise those two pixels are left as they are here.
                if ((this.absoluteTable[((values[4] - values[5]) + 0xff)] & 0xff) < quantizer)
                {
                    // middle applies taps 2,-5,5,-2 across the edge; left and right apply the same
                    // taps to values[1..4] and values[5..8]. delta is five sixty-fourths of the
                    // amount that shrinking middle to the smallest of the three magnitudes would
                    // remove, rounded. Example: with values 100,100,100,100,100,90,92,90,92,90,
                    // middle = -34, left = 0, right = -14, so delta = (5*34 + 32) >> 6 = 3.
                    int middle = (((values[3] << 1) - (values[4] * 5)) + (values[5] * 5)) - (values[6] << 1);
                    int left = (((values[1] << 1) - (values[2] * 5)) + (values[3] * 5)) - (values[4] << 1);
                    int right = (((values[5] << 1) - (values[6] * 5)) + (values[7] * 5)) - (values[8] << 1);
                    int delta = ((5 * ((Sign(middle) * Math.Min(Math.Abs(middle), Math.Min(Math.Abs(left), Math.Abs(right)))) - middle)) + 0x20) >> 6;
                    // limit is half the step across the edge, rounded toward zero. delta is
                    // clamped between 0 and limit in the step's direction, so the two pixels move
                    // toward each other by at most half the step and never cross. In the example,
                    // limit is 5, delta stays 3, and the pixels become 97 and 93. A step of 1
                    // gives limit 0 and no change.
                    int limit = (values[4] - values[5]) / 2;
                    if (limit > 0)
                    {
                        delta = (delta < 0) ? 0 : ((delta > limit) ? limit : delta);
                    }
                    else
                    {
                        delta = (delta > 0) ? 0 : ((delta < limit) ? limit : delta);
                    }
                    plane[indices[4]] = (sbyte) (plane[indices[4]] - delta);
                    plane[indices[5]] = (sbyte) (plane[indices[5]] + delta);
                }
                if (strong)
                {
                    // A gap is flagged when its magnitude exceeds quantizer + 2; all nine gaps
                    // between values[0..9] are tested.
                    if ((this.absoluteTable[((values[0] - values[1]) + 0xff)] & 0xff) > (quantizer + 2))
                    {
                        this.edgeFlags[0] = 1;
                    }
                    else
                    {
                        this.edgeFlags[0] = 0;
                    }
                    if ((this.absoluteTable[((values[1] - values[2]) + 0xff)] & 0xff) > (quantizer + 2))
                    {
                        this.edgeFlags[1] = 1;
                    }
                    else
                    {
                        this.edgeFlags[1] = 0;
                    }
                    if ((this.absoluteTable[((values[2] - values[3]) + 0xff)] & 0xff) > (quantizer + 2))
                    {
                        this.edgeFlags[2] = 1;
                    }
                    else
                    {
                        this.edgeFlags[2] = 0;
                    }
                    if ((this.absoluteTable[((values[3] - values[4]) + 0xff)] & 0xff) > (quantizer + 2))
                    {
                        this.edgeFlags[3] = 1;
                    }
                    else
                    {
                        this.edgeFlags[3] = 0;
                    }
                    if ((this.absoluteTable[((values[4] - values[5]) + 0xff)] & 0xff) > (quantizer + 2))
                    {
                        this.edgeFlags[4] = 1;
                    }
                    else
                    {
                        this.edgeFlags[4] = 0;
                    }
                    if ((this.absoluteTable[((values[5] - values[6]) + 0xff)] & 0xff) > (quantizer + 2))
                    {
                        this.edgeFlags[5] = 1;
                    }
                    else
                    {
                        this.edgeFlags[5] = 0;
                    }
                    if ((this.absoluteTable[((values[6] - values[7]) + 0xff)] & 0xff) > (quantizer + 2))
                    {
                        this.edgeFlags[6] = 1;
                    }
                    else
                    {
                        this.edgeFlags[6] = 0;
                    }
                    if ((this.absoluteTable[((values[7] - values[8]) + 0xff)] & 0xff) > (quantizer + 2))
                    {
                        this.edgeFlags[7] = 1;
                    }
                    else
                    {
                        this.edgeFlags[7] = 0;
                    }
                    if ((this.absoluteTable[((values[8] - values[9]) + 0xff)] & 0xff) > (quantizer + 2))
                    {
                        this.edgeFlags[8] = 1;
                    }
                    else
                    {
                        this.edgeFlags[8] = 0;
                    }
                    // After this chain, a flag set at any gap stays set for every later gap up to
                    // index 8, so edgeFlags[k] means some gap from 0 to k is large.
                    this.edgeFlags[1] |= this.edgeFlags[0];
                    this.edgeFlags[2] |= this.edgeFlags[1];
                    this.edgeFlags[3] |= this.edgeFlags[2];
                    this.edgeFlags[4] |= this.edgeFlags[3];
                    this.edgeFlags[5] |= this.edgeFlags[4];
                    this.edgeFlags[6] |= this.edgeFlags[5];
                    this.edgeFlags[7] |= this.edgeFlags[6];
                    this.edgeFlags[8] |= this.edgeFlags[7];
                    this.edgeFlags[9] |= this.edgeFlags[8];
                    // For samples 1 to 7: a sample whose flag is set is written back unchanged;
                    // when only the next gap is flagged it becomes the average with its left
                    // neighbour; otherwise it gets weights 1,2,1 over its two neighbours. Example:
                    // if only gap 4 is large, samples 1 and 2 get 1,2,1 smoothing, sample 3
                    // becomes (v2+v3)>>1, and samples 4 to 8 get their snapshot values.
                    plane[indices[1]] = (sbyte) ((this.edgeFlags[1] == 0) ? ((this.edgeFlags[0] == 0) ? ((this.edgeFlags[2] == 0) ? (((values[0] + (values[1] << 1)) + values[2]) >> 2) : ((values[0] + values[1]) >> 1)) : ((values[1] + values[2]) >> 1)) : values[1]);
                    plane[indices[2]] = (sbyte) ((this.edgeFlags[2] == 0) ? ((this.edgeFlags[1] == 0) ? ((this.edgeFlags[3] == 0) ? (((values[1] + (values[2] << 1)) + values[3]) >> 2) : ((values[1] + values[2]) >> 1)) : ((values[2] + values[3]) >> 1)) : values[2]);
                    plane[indices[3]] = (sbyte) ((this.edgeFlags[3] == 0) ? ((this.edgeFlags[2] == 0) ? ((this.edgeFlags[4] == 0) ? (((values[2] + (values[3] << 1)) + values[4]) >> 2) : ((values[2] + values[3]) >> 1)) : ((values[3] + values[4]) >> 1)) : values[3]);
                    plane[indices[4]] = (sbyte) ((this.edgeFlags[4] == 0) ? ((this.edgeFlags[3] == 0) ? ((this.edgeFlags[5] == 0) ? (((values[3] + (values[4] << 1)) + values[5]) >> 2) : ((values[3] + values[4]) >> 1)) : ((values[4] + values[5]) >> 1)) : values[4]);
                    plane[indices[5]] = (sbyte) ((this.edgeFlags[5] == 0) ? ((this.edgeFlags[4] == 0) ? ((this.edgeFlags[6] == 0) ? (((values[4] + (values[5] << 1)) + values[6]) >> 2) : ((values[4] + values[5]) >> 1)) : ((values[5] + values[6]) >> 1)) : values[5]);
                    plane[indices[6]] = (sbyte) ((this.edgeFlags[6] == 0) ? ((this.edgeFlags[5] == 0) ? ((this.edgeFlags[7] == 0) ? (((values[5] + (values[6] << 1)) + values[7]) >> 2) : ((values[5] + values[6]) >> 1)) : ((values[6] + values[7]) >> 1)) : values[6]);
                    plane[indices[7]] = (sbyte) ((this.edgeFlags[7] == 0) ? ((this.edgeFlags[6] == 0) ? ((this.edgeFlags[8] == 0) ? (((values[6] + (values[7] << 1)) + values[8]) >> 2) : ((values[6] + values[7]) >> 1)) : ((values[7] + values[8]) >> 1)) : values[7]);
                    plane[indices[8]] = (sbyte) ((this.edgeFlags[8] == 0) ? ((this.edgeFlags[7] == 0) ? ((this.edgeFlags[9] == 0) ? (((values[7] + (values[8] << 1)) + values[9]) >> 2) : ((values[7] + values[8]) >> 1)) : ((values[8] + values[9]) >> 1)) : values[8]);
                }
            }
            else
            {
                // The flat path filters only when the eight inner samples span less than
                // 2*quantizer; for example, quantizer 4 allows a spread of at most 7.
                int maximum = Math.Max(values[1], Math.Max(values[2], Math.Max(values[3], Math.Max(values[4], Math.Max(values[5], Math.Max(values[6], Math.Max(values[7], values[8])))))));
                int minimum = Math.Min(values[1], Math.Min(values[2], Math.Min(values[3], Math.Min(values[4], Math.Min(values[5], Math.Min(values[6], Math.Min(values[7], values[8])))))));
                if ((maximum - minimum) < (2 * quantizer))
                {
                    int first;
                    int last;
                    // first and last pad the outer taps. The outermost sample is used only when
                    // its step to the neighbouring inner sample is below quantizer; otherwise the
                    // inner sample is repeated.
                    if ((this.absoluteTable[((values[1] - values[0]) + 0xff)] & 0xff) < quantizer)
                    {
                        first = values[0];
                    }
                    else
                    {
                        first = values[1];
                    }
                    if ((this.absoluteTable[((values[8] - values[9]) + 0xff)] & 0xff) < quantizer)
                    {
                        last = values[9];
                    }
                    else
                    {
                        last = values[8];
                    }
                    // Each output is a weighted sum whose weights total 16, with +8 rounding
                    // before >> 4, so a constant run stays constant: eight samples of 100 with
                    // first 100 give (1600 + 8) >> 4 = 100.
                    plane[indices[1]] = (sbyte) ((((((((6 * first) + (values[1] << 2)) + (values[2] << 1)) + (values[3] << 1)) + values[4]) + values[5]) + 8) >> 4);
                    plane[indices[2]] = (sbyte) (((((((((first << 2) + (values[1] << 1)) + (values[2] << 2)) + (values[3] << 1)) + (values[4] << 1)) + values[5]) + values[6]) + 8) >> 4);
                    plane[indices[3]] = (sbyte) ((((((((((first << 1) + (values[1] << 1)) + (values[2] << 1)) + (values[3] << 2)) + (values[4] << 1)) + (values[5] << 1)) + values[6]) + values[7]) + 8) >> 4);
                    plane[indices[4]] = (sbyte) ((((((((((first + values[1]) + (values[2] << 1)) + (values[3] << 1)) + (values[4] << 2)) + (values[5] << 1)) + (values[6] << 1)) + values[7]) + values[8]) + 8) >> 4);
                    plane[indices[5]] = (sbyte) ((((((((((values[1] + values[2]) + (values[3] << 1)) + (values[4] << 1)) + (values[5] << 2)) + (values[6] << 1)) + (values[7] << 1)) + values[8]) + last) + 8) >> 4);
                    plane[indices[6]] = (sbyte) (((((((((values[2] + values[3]) + (values[4] << 1)) + (values[5] << 1)) + (values[6] << 2)) + (values[7] << 1)) + (values[8] << 1)) + (last << 1)) + 8) >> 4);
                    plane[indices[7]] = (sbyte) ((((((((values[3] + values[4]) + (values[5] << 1)) + (values[6] << 1)) + (values[7] << 2)) + (values[8] << 1)) + (last << 2)) + 8) >> 4);
                    plane[indices[8]] = (sbyte) (((((((values[4] + values[5]) + (values[6] << 1)) + (values[7] << 1)) + (values[8] << 2)) + (6 * last)) + 8) >> 4);
                }
            }
        }

        /// <summary>
        /// Filters the horizontal edge at offset over eight adjacent columns, each as its own
        /// 10-pixel vertical line. The columns do not overlap, so their order does not matter, but
        /// each load must come directly before its filter because both use the shared scratch
        /// arrays. Lines see pixels already changed by earlier edges that overlap them.
        /// </summary>
        private void FilterHorizontalEdge(sbyte[] plane, int offset, int stride, int quantizer, bool strong)
        {
            this.LoadColumnSamples(this.samples, this.sampleIndices, 0, plane, offset, stride);
            this.FilterSamples(this.samples, this.sampleIndices, plane, quantizer, strong);
            this.LoadColumnSamples(this.samples, this.sampleIndices, 1, plane, offset, stride);
            this.FilterSamples(this.samples, this.sampleIndices, plane, quantizer, strong);
            this.LoadColumnSamples(this.samples, this.sampleIndices, 2, plane, offset, stride);
            this.FilterSamples(this.samples, this.sampleIndices, plane, quantizer, strong);
            this.LoadColumnSamples(this.samples, this.sampleIndices, 3, plane, offset, stride);
            this.FilterSamples(this.samples, this.sampleIndices, plane, quantizer, strong);
            this.LoadColumnSamples(this.samples, this.sampleIndices, 4, plane, offset, stride);
            this.FilterSamples(this.samples, this.sampleIndices, plane, quantizer, strong);
            this.LoadColumnSamples(this.samples, this.sampleIndices, 5, plane, offset, stride);
            this.FilterSamples(this.samples, this.sampleIndices, plane, quantizer, strong);
            this.LoadColumnSamples(this.samples, this.sampleIndices, 6, plane, offset, stride);
            this.FilterSamples(this.samples, this.sampleIndices, plane, quantizer, strong);
            this.LoadColumnSamples(this.samples, this.sampleIndices, 7, plane, offset, stride);
            this.FilterSamples(this.samples, this.sampleIndices, plane, quantizer, strong);
        }

        /// <summary>
        /// Filters the vertical edge at offset over eight rows starting at offset's row, each a
        /// 10-pixel horizontal line crossing between offset-1 and offset.
        /// </summary>
        private void FilterVerticalEdge(sbyte[] plane, int offset, int stride, int quantizer, bool strong)
        {
            this.LoadRowSamples(this.samples, this.sampleIndices, 0, plane, offset, stride);
            this.FilterSamples(this.samples, this.sampleIndices, plane, quantizer, strong);
            this.LoadRowSamples(this.samples, this.sampleIndices, 1, plane, offset, stride);
            this.FilterSamples(this.samples, this.sampleIndices, plane, quantizer, strong);
            this.LoadRowSamples(this.samples, this.sampleIndices, 2, plane, offset, stride);
            this.FilterSamples(this.samples, this.sampleIndices, plane, quantizer, strong);
            this.LoadRowSamples(this.samples, this.sampleIndices, 3, plane, offset, stride);
            this.FilterSamples(this.samples, this.sampleIndices, plane, quantizer, strong);
            this.LoadRowSamples(this.samples, this.sampleIndices, 4, plane, offset, stride);
            this.FilterSamples(this.samples, this.sampleIndices, plane, quantizer, strong);
            this.LoadRowSamples(this.samples, this.sampleIndices, 5, plane, offset, stride);
            this.FilterSamples(this.samples, this.sampleIndices, plane, quantizer, strong);
            this.LoadRowSamples(this.samples, this.sampleIndices, 6, plane, offset, stride);
            this.FilterSamples(this.samples, this.sampleIndices, plane, quantizer, strong);
            this.LoadRowSamples(this.samples, this.sampleIndices, 7, plane, offset, stride);
            this.FilterSamples(this.samples, this.sampleIndices, plane, quantizer, strong);
        }

        private void ApplyPostProcessing(sbyte[] source, int sourceOffset, sbyte[] target, int targetOffset, int stride, int width, int height, int phase)
        {
        }

        /// <summary>
        /// Adds amount to each pixel in the width x height region starting at offset and clamps the
        /// result to 0..255: 250 + 10 gives 255, and 5 - 10 gives 0. The clamped value is stored
        /// back through an sbyte cast.
        /// </summary>
        private void AdjustBrightness(sbyte[] plane, int offset, int stride, int width, int height, int amount)
        {
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    plane[(i * stride) + j + offset] = (sbyte) ((((plane[(i * stride) + j + offset] & 0xff) + amount) < 0) ? 0 : ((((plane[(i * stride) + j + offset] & 0xff) + amount) > 0xff) ? 0xff : ((plane[(i * stride) + j + offset] & 0xff) + amount)));
                }
            }
        }
    }
}
