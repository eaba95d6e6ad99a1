using App.Metadata.Names;
using H263Codec2;
using MediaCodec.MotionCore;
using Model;
using Text.Tables;

namespace H263Codec
{
    internal partial class H263Encoder : MotionCompensator
    {
        /// <summary>
        /// Makes two passes over the macroblock rows. The first sends each macroblock to
        /// TransferBlockSet with its own quantiser, or with the quantiser of the macroblock above
        /// when it is not coded. Nothing is sent when both are not coded. The second pass calls
        /// CopyInterBlocks with the macroblock's own quantiser or its left neighbour's, and calls
        /// ApplyPredictionRow only for coded macroblocks.
        /// </summary>
        private void DecodeMacroblocks(Picture picture)
        {
            PictureHeader header = VideoSeq.VideoPicture;
            int py = picture.StepY;
            int pcb = picture.StepCb;
            int pcr = picture.StepCr;
            int mpr = picture.MbPerRow;
            int mpc = picture.MbPerCol;
            int mbc;
            // Starts at row 1 because the fallback reads one row up (dx + id - mpr), which would
            // be a negative index in row 0.
            for (mbc = 1; mbc < mpc; mbc = mbc + 1)
            {
                // Any positive GOBboundary skips the row here. The second pass skips only values
                // above 1, so a row marked 1 still gets the second pass.
                if (VideoSeq.GOBboundary[mbc] > 0)
                {
                    continue;
                }

                byte[] a = picture.PlaneY;
                // A macroblock row is 16 luma lines and 8 chroma lines, hence the shifts. With a
                // luma stride of 200, row 2 starts 200*16*2 = 6400 bytes past PredOffsetY.
                int p = picture.PredOffsetY + (py << 4) * mbc;
                byte[] b = picture.PlaneCb;
                int t = picture.PredOffsetCb + (pcb << 3) * mbc;
                byte[] f = picture.PlaneCr;
                int x = picture.PredOffsetCr + (pcr << 3) * mbc;
                Macroblock[] dt = VideoSeq.MBinfo;
                int dx = mpr * mbc;
                for (int id = 0; id < mpr; id = id + 1)
                {
                    int source;
                    if (dt[dx + id].type != MacroBlockType.NotCoded)
                    {
                        source = dx + id;
                    }
                    else if (dt[dx + id - mpr].type != MacroBlockType.NotCoded)
                    {
                        source = dx + id - mpr;
                    }
                    else
                    {
                        source = -1;
                    }

                    if (source >= 0)
                    {
                        int dy = dt[source].quant;
                        // With modQuant set, the second quantiser argument goes through
                        // quantTable. Otherwise both arguments carry the same value.
                        int fr = (header.oppmodes.modQuant != 0) ? quantTable[dy] : dy;
                        TransferBlockSet(a, p, py, b, t, pcb, f, x, pcr, dy, fr);
                    }

                    // One macroblock to the right is 16 luma bytes and 8 chroma bytes.
                    p = p + 16;
                    t = t + 8;
                    x = x + 8;
                }
            }

            for (mbc = 0; mbc < mpc; mbc = mbc + 1)
            {
                if (VideoSeq.GOBboundary[mbc] > 1)
                {
                    continue;
                }

                byte[] a = picture.PlaneY;
                int p = picture.PredOffsetY + (py << 4) * mbc;
                byte[] b = picture.PlaneCb;
                int t = picture.PredOffsetCb + (pcb << 3) * mbc;
                byte[] f = picture.PlaneCr;
                int x = picture.PredOffsetCr + (pcr << 3) * mbc;
                Macroblock[] dt = VideoSeq.MBinfo;
                int dx = mpr * mbc;
                int dy;
                int fr;
                // The first macroblock of a row has no left neighbour to fall back on, so it only
                // gets ApplyPredictionRow, and only when coded.
                if (dt[dx].type != MacroBlockType.NotCoded)
                {
                    dy = dt[dx].quant;
                    this.ApplyPredictionRow(a, p, py, dy);
                }

                for (int id = 1; id < mpr; id = id + 1)
                {
                    // The offsets advance before the type test so they stay on macroblock id even
                    // when it and its left neighbour are both skipped.
                    p = p + 16;
                    t = t + 8;
                    x = x + 8;
                    if (dt[dx + id].type != MacroBlockType.NotCoded)
                    {
                        dy = dt[dx + id].quant;
                        fr = (header.oppmodes.modQuant != 0) ? quantTable[dy] : dy;
                        this.CopyInterBlocks(a, p, py, b, t, pcb, f, x, pcr, dy, fr);
                        this.ApplyPredictionRow(a, p, py, dy);
                    }
                    else if (dt[dx + id - 1].type != MacroBlockType.NotCoded)
                    {
                        dy = dt[dx + id - 1].quant;
                        fr = (header.oppmodes.modQuant != 0) ? quantTable[dy] : dy;
                        this.CopyInterBlocks(a, p, py, b, t, pcb, f, x, pcr, dy, fr);
                    }
                }
            }
        }

        /// <summary>
        /// Does the work of DecodeMacroblocks in a single pass. While row mbc gets
        /// TransferBlockSet, the row above (16 luma and 8 chroma lines back) gets CopyInterBlocks
        /// and ApplyPredictionRow, so that step runs one row behind. No macroblock type is checked,
        /// so every quantiser is used. A row with GOBboundary 1 only lets the row above be
        /// processed, and rows above 1 trigger neither step.
        /// </summary>
        private void DecodeMacroblocksRowwise(Picture picture)
        {
            byte[] a;
            byte[] b;
            byte[] f;
            int p;
            int t;
            int x;
            Macroblock[] dt;
            int dx;
            int dy;
            int fr;
            int id;
            PictureHeader header = VideoSeq.VideoPicture;
            int im = header.oppmodes.modQuant;
            int py = picture.StepY;
            int pcb = picture.StepCb;
            int pcr = picture.StepCr;
            int mpr = picture.MbPerRow;
            int mpc = picture.MbPerCol;
            int mbc;
            // Row 0 never gets TransferBlockSet here. Its lagged step runs in the iteration for
            // row 1.
            for (mbc = 1; mbc < mpc; mbc = mbc + 1)
            {
                a = picture.PlaneY;
                p = picture.PredOffsetY + (py << 4) * mbc;
                b = picture.PlaneCb;
                t = picture.PredOffsetCb + (pcb << 3) * mbc;
                f = picture.PlaneCr;
                x = picture.PredOffsetCr + (pcr << 3) * mbc;
                dt = VideoSeq.MBinfo;
                dx = mpr * mbc;
                if (VideoSeq.GOBboundary[mbc] <= 0)
                {
                    dy = dt[dx].quant;
                    fr = (im != 0) ? quantTable[dy] : dy;
                    TransferBlockSet(a, p, py, b, t, pcb, f, x, pcr, dy, fr);
                    // The leftmost macroblock of the row above only gets ApplyPredictionRow, as in
                    // the second pass of DecodeMacroblocks.
                    this.ApplyPredictionRow(a, p - 16 * py, py, dt[dx - mpr].quant);
                    for (id = 1; id < mpr; id = id + 1)
                    {
                        p = p + 16;
                        t = t + 8;
                        x = x + 8;
                        dy = dt[dx + id].quant;
                        fr = (im != 0) ? quantTable[dy] : dy;
                        TransferBlockSet(a, p, py, b, t, pcb, f, x, pcr, dy, fr);
                        dy = dt[dx + id - mpr].quant;
                        fr = (im != 0) ? quantTable[dy] : dy;
                        this.CopyInterBlocks(a, p - 16 * py, py, b, t - 8 * pcb, pcb, f, x - 8 * pcr, pcr, dy, fr);
                        this.ApplyPredictionRow(a, p - 16 * py, py, dy);
                    }
                }
                else if (VideoSeq.GOBboundary[mbc] <= 1)
                {
                    dy = dt[dx - mpr].quant;
                    this.ApplyPredictionRow(a, p - 16 * py, py, dy);
                    for (id = 1; id < mpr; id = id + 1)
                    {
                        p = p + 16;
                        t = t + 8;
                        x = x + 8;
                        dy = dt[dx + id - mpr].quant;
                        fr = (im != 0) ? quantTable[dy] : dy;
                        this.CopyInterBlocks(a, p - 16 * py, py, b, t - 8 * pcb, pcb, f, x - 8 * pcr, pcr, dy, fr);
                        this.ApplyPredictionRow(a, p - 16 * py, py, dy);
                    }
                }
            }

            // The last row has no later iteration to run its lagged step, so that step is done
            // here. With mpc of 1, this is all the work done.
            a = picture.PlaneY;
            p = picture.PredOffsetY + (py << 4) * (mpc - 1);
            b = picture.PlaneCb;
            t = picture.PredOffsetCb + (pcb << 3) * (mpc - 1);
            f = picture.PlaneCr;
            x = picture.PredOffsetCr + (pcr << 3) * (mpc - 1);
            dt = VideoSeq.MBinfo;
            dx = mpr * (mpc - 1);
            dy = dt[dx].quant;
            this.ApplyPredictionRow(a, p, py, dy);
            for (id = 1; id < mpr; id = id + 1)
            {
                p = p + 16;
                t = t + 8;
                x = x + 8;
                dy = dt[dx + id].quant;
                fr = (im != 0) ? quantTable[dy] : dy;
                this.CopyInterBlocks(a, p, py, b, t, pcb, f, x, pcr, dy, fr);
                this.ApplyPredictionRow(a, p, py, dy);
            }
        }

        /// <summary>
        /// Peeks 7 bits and consumes only the length of the code found, so the bits after it stay
        /// unread.
        /// </summary>
        private int ReadShortMbType(ref MacroBlockType type, ref int cbpcLow, ref int cbpcHigh)
        {
            uint a;
            a = BitStream.PeekBits(7);
            // Seven zero bits are stuffing and must be followed by the 2-bit value 1. Anything
            // else is reported and returns ErrorCode.
            if (a == 0)
            {
                BitStream.SkipBits(7);
                if (BitStream.ReadBits(2) != 1)
                {
                    this.ReportError(StringLookupB.Lookup(289419372));
                    return ErrorCode;
                }

                type = MacroBlockType.Stuffing;
                return SuccessCode;
            }

            if (a > 3)
            {
                // Codes 4..127 index the table by their top five bits: 0b0101100 gives a >> 2 =
                // 11, which is entry 10. h.len packs the code length in the masked bits and the
                // two cbpc flags in bits 4 and 5.
                VlcEntry h = CoefTableA[(int)(a >> 2) - 1];
                type = (MacroBlockType)h.code;
                int b;
                b = h.len & H263e_ASPECT_RATIO_EXTPAR;
                // These flags come back as 16/32 or 0, while the short-code branch yields 1 and 2
                // or 0. Callers can therefore only test them against zero.
                cbpcLow = h.len & 16;
                cbpcHigh = h.len & 32;
                BitStream.SkipBits(b);
            }
            else
            {
                // Code 1 is IntraQ with cbpcHigh 2 and takes 7 bits. Codes 2 and 3 are Intra with
                // cbpcHigh 0 and take 6 bits, because their last peeked bit belongs to the next
                // field.
                cbpcHigh = 2 & ~(int)a;
                cbpcLow = 1;
                type = ((a & 2) != 0) ? MacroBlockType.Intra : MacroBlockType.IntraQ;
                BitStream.SkipBits(7 - (int)(a >> 1));
            }

            return SuccessCode;
        }

        /// <summary>
        /// Peeks 8 bits and classifies the code by its leading zeros. Every branch except stuffing
        /// sets b to the code length, which is consumed once at the end.
        /// </summary>
        private int ReadInterMbType(ref MacroBlockType type, ref int cbpc)
        {
            uint a;
            int b;
            a = BitStream.PeekBits(8);
            if (a >= 32)
            {
                // A leading 1 (values 4..7) is a 1-bit Inter code with cbpc 0. The prefixes 001,
                // 010 and 011 are 3-bit Inter codes with cbpc 1..3; for example, 0x40 gives 2.
                a = a >> 5;
                type = MacroBlockType.Inter;
                cbpc = (a > 3) ? 0 : ((int)(a & 3));
                b = (a > 3) ? 1 : 3;
            }
            else if (a >= 16)
            {
                type = MacroBlockType.InterQ;
                cbpc = 0;
                b = 4;
            }
            else if (a == 0)
            {
                // Eight zeros count as stuffing only when followed by a 1 bit, which is also read
                // here. Stuffing returns early without the shared skip.
                BitStream.SkipBits(8);
                if (BitStream.ReadBit() != 1)
                {
                    this.ReportError(XorStringDecoderC.Decode(289419367));
                    return ErrorCode;
                }

                type = MacroBlockType.Stuffing;
                return SuccessCode;
            }
            else
            {
                // Codes 1..15 index CoefTableD directly, and cbpc is h.len from bit 4 up.
                VlcEntry h = CoefTableD[(int)a - 1];
                type = (MacroBlockType)h.code;
                b = h.len & H263e_ASPECT_RATIO_EXTPAR;
                cbpc = h.len >> 4;
            }

            BitStream.SkipBits(b);
            return SuccessCode;
        }

        /// <summary>
        /// On the stuffing and short-code branches, cbpcLow and cbpcHigh keep the values the caller
        /// passed.
        /// </summary>
        private int ReadIntraMbType(ref MacroBlockType type, ref int cbpcLow, ref int cbpcHigh)
        {
            uint a;
            a = BitStream.PeekBits(8);
            if (a == 0)
            {
                BitStream.SkipBits(8);
                if (BitStream.ReadBit() != 1)
                {
                    this.ReportError(XorStringDecoderC.Decode(289419366));
                    return ErrorCode;
                }

                type = MacroBlockType.Stuffing;
                return SuccessCode;
            }

            // Code 1 is IntraQ over 8 bits. Codes 2 and 3 are Intra over 7 bits.
            if (a <= 3)
            {
                type = ((a & 2) != 0) ? MacroBlockType.Intra : MacroBlockType.IntraQ;
                BitStream.SkipBits(8 - (int)(a >> 1));
                return SuccessCode;
            }

            // After dropping two bits, a is 1..63. Values 8..63 pick CoefTableC by their top three
            // bits, and values 1..7 pick CoefTableB directly; both give entries 0..6.
            a = a >> 2;
            int b;
            VlcEntry h;
            if (a >= 8)
            {
                h = CoefTableC[(int)(a >> 3) - 1];
            }
            else
            {
                h = CoefTableB[(int)a - 1];
            }

            type = (MacroBlockType)h.code;
            b = h.len & H263e_ASPECT_RATIO_EXTPAR;
            cbpcLow = h.len & 16;
            cbpcHigh = h.len & 32;
            BitStream.SkipBits(b);
            return SuccessCode;
        }

        /// <summary>
        /// Copies count macroblocks of all three planes from source to target in raster order,
        /// starting at (row, column). A row wraps when the index reaches a multiple of mbPerRow,
        /// and a count of zero or less does nothing.
        /// </summary>
        private void MotionCompensate(Picture target, Picture source, int mbPerRow, int row, int column, int count)
        {
            if (count <= 0)
            {
                return;
            }

            int a;
            int y;
            int z;
            int b, p, t;
            y = source.StepY;
            z = source.StepCb;
            a = source.StepCr;
            b = target.StepY;
            p = target.StepCb;
            t = target.StepCr;
            byte[] py = source.PlaneY;
            byte[] pcb = source.PlaneCb;
            byte[] pcr = source.PlaneCr;
            int vpy = source.PredOffsetY + (row * y + column) * 16;
            int vpcb = source.PredOffsetCb + (row * z + column) * 8;
            int vpcr = source.PredOffsetCr + (row * a + column) * 8;
            byte[] py2 = target.PlaneY;
            int vpy2 = target.PredOffsetY + (row * b + column) * 16;
            byte[] pcb2 = target.PlaneCb;
            int vpcb2 = target.PredOffsetCb + (row * p + column) * 8;
            byte[] pcr2 = target.PlaneCr;
            int vpcr2 = target.PredOffsetCr + (row * t + column) * 8;
            int mbc;
            for (mbc = row * mbPerRow + column; mbc < row * mbPerRow + column + count; mbc = mbc + 1)
            {
                CopyRows16(py2, vpy2, b, py, vpy, y);
                this.CopyRows8(pcb2, vpcb2, p, pcb, vpcb, z);
                this.CopyRows8(pcr2, vpcr2, t, pcr, vpcr, a);
                if ((mbc + 1) % mbPerRow != 0)
                {
                    vpy = vpy + 16;
                    vpcr = vpcr + 8;
                    vpcb = vpcb + 8;
                    vpy2 = vpy2 + 16;
                    vpcr2 = vpcr2 + 8;
                    vpcb2 = vpcb2 + 8;
                }
                else
                {
                    // Starting from the last macroblock of a row, this lands on the first
                    // macroblock of the next row only if the stride is 16 * (mbPerRow + 2 *
                    // H263_NUM_EXT_MB), or 8 times that for chroma. For example, with mbPerRow 11
                    // and H263_NUM_EXT_MB 1 the stride is 208, and 3*16 + 15*208 = 3168 = 16*208 -
                    // 10*16.
                    vpy = vpy + (2 * H263_NUM_EXT_MB + 1) * 16 + (y * 16) - y;
                    vpcb = vpcb + (2 * H263_NUM_EXT_MB + 1) * 8 + (z * 8) - z;
                    vpcr = vpcr + (2 * H263_NUM_EXT_MB + 1) * 8 + (a * 8) - a;
                    vpy2 = vpy2 + (2 * H263_NUM_EXT_MB + 1) * 16 + (b * 16) - b;
                    vpcb2 = vpcb2 + (2 * H263_NUM_EXT_MB + 1) * 8 + (p * 8) - p;
                    vpcr2 = vpcr2 + (2 * H263_NUM_EXT_MB + 1) * 8 + (t * 8) - t;
                }
            }
        }

        /// <summary>
        /// Copies the edge pixels of a width-by-height picture outward into a band of border bytes
        /// on every side. Rows are stride bytes apart.
        /// </summary>
        private void PadBlockBorders(byte[] plane, int offset, int width, int height, int border, int stride)
        {
            int a;
            int b;
            int f;
            int p;
            int t;
            int x;
            int y;
            byte z;
            byte ba;
            // a is the left band of the first picture row, and b is the first byte past that row's
            // right edge. plane[a + border] and plane[b - 1] are the pixels repeated outward.
            a = offset + stride * border;
            b = a + width + border;
            // Bands of 8 and 16 use unrolled loops. Any other width goes through FillBytes2.
            if (border == 8)
            {
                for (t = 0; t < height; t = t + 1)
                {
                    z = plane[a + 8];
                    ba = plane[b - 1];
                    for (y = 0; y < 8; y = y + 1)
                    {
                        plane[a + y] = z;
                        plane[b + y] = ba;
                    }

                    a = a + stride;
                    b = b + stride;
                }
            }
            else if (border == 16)
            {
                for (t = 0; t < height; t = t + 1)
                {
                    z = plane[a + 16];
                    ba = plane[b - 1];
                    for (y = 0; y < 16; y = y + 1)
                    {
                        plane[a + y] = z;
                        plane[b + y] = ba;
                    }

                    a = a + stride;
                    b = b + stride;
                }
            }
            else
            {
                for (t = 0; t < height; t = t + 1)
                {
                    this.FillBytes2(plane[a + border], plane, a, border);
                    this.FillBytes2(plane[b - 1], plane, b, border);
                    a = a + stride;
                    b = b + stride;
                }
            }

            // Runs after the side padding so each copied row already holds its padded side bytes,
            // which also fills the corners. The first picture row is repeated upward and the last
            // one downward, width + 2 * border bytes each.
            a = 0;
            f = border * stride;
            b = f + height * stride;
            p = b - stride;
            x = width + 2 * border;
            for (t = 0; t < border; t = t + 1)
            {
                CopyBytes(plane, f, plane, a, x);
                CopyBytes(plane, p, plane, b, x);
                a = a + stride;
                b = b + stride;
            }
        }

        /// <summary>
        /// With coded 0, the block is only predicted from reference by vector. Otherwise
        /// coefficients are decoded in one of three syntaxes, transformed, and passed with the
        /// prediction inputs to PredictChromaFromResidual. A decoding error is reported and returns
        /// before dest is written.
        /// </summary>
        private void ReconstructBlock(int quant, int coded, byte[] dest, int destOffset, byte[] reference, int refOffset, int stride, short[] block, int blockOffset, MotionVector vector, int mode)
        {
            int a;
            int b;
            if (coded == 0)
            {
                this.PredictBlock8ByVector(dest, destOffset, stride, reference, refOffset, stride, vector, mode);
                return;
            }

            this.ClearBlockShortsAt(block, blockOffset);
            a = 0;
            b = VideoSeq.VideoPicture.oppmodes.modQuant;
            if (VideoSeq.VideoPicture.sorenson_format != 0)
            {
                if (this.ReadSorensonCoefficients(block, ref a, quant) != OkResult)
                {
                    this.ReportError(StringDecoder.Decode(289419368));
                    return;
                }
            }

            else if (VideoSeq.VideoPicture.oppmodes.altInterVLC != 0)
            {
                // Decodes into the 64 shorts after the block, retrying with the escape variant if
                // the first call fails. The results are then dequantised and scattered back, so
                // block must hold at least blockOffset + 128 shorts.
                if (this.DecodeAltInterCoefficients(block, blockOffset + 64, ref a, b, VlcSelectorA) != OkResult
                    && DecodeAltInterCoefficientsEscape(block, blockOffset + 64, ref a, 1, b, VlcSelectorA) != OkResult)
                {
                    this.ReportError(StringDecoder.Decode(289419367));
                    return;
                }

                this.DequantizeCoefficients(block, blockOffset + 64, a, quant, b);
                this.ScatterCoefficients(block, blockOffset + 64, block, blockOffset, a, VlcSelectorB);
            }
            else if (DecodeInterCoefficients(block, blockOffset, ref a, quant, b) != OkResult)
            {
                this.ReportError(BoxWriter.GetString(289419368));
                return;
            }

            // A count of zero keeps only the first coefficient, spread flat with rounding: 100
            // gives (100 + 4) >> 3 = 13.
            if (a == 0)
            {
                this.FillShortBlock((short)((block[blockOffset] + 4) >> 3), block, blockOffset);
            }
            else
            {
                this.InverseTransformFull(block, blockOffset);
            }

            PredictChromaFromResidual(dest, destOffset, stride, block, blockOffset, reference, refOffset, stride, vector, mode);
        }
    }
}
