/*
 * Decodes the macroblocks of a P picture from BitStream into VideoSeq.cFrame, using a
 * prefix-indexed MCBPC table built once by the static constructor and Table 14 or reversible-code
 * motion vector data. DecodePicture walks GOBs and rows. INTRA macroblocks are written into the
 * picture at once. INTER and skipped macroblocks only record their vectors in VideoSeq.MBinfo and
 * their coefficients in per-column buffers, and PredictRow later forms their prediction, adds the
 * residuals and filters one inner edge. On a read error, RecoverRow predicts the part of the row
 * already read, then hands over to concealment. Small helpers cover deblocking edges, averaging a
 * second prediction into a block, and an 8x8 block predicted from another picture.
 */
using H263Codec2;
using MediaCodec.MotionCore;
using Model;

namespace H263Codec
{
    /// <summary>
    /// The P picture: motion vector data (Table 14, the reversible codes of Annex D), prediction with one or four
    /// vectors or overlapped (Annex F), INTER residuals, and the deblocking filter across block edges (Annex J).
    /// </summary>
    internal partial class H263Encoder
    {
        /// <summary>Table 14 by |MVD| in half samples (0-32): code and length, a sign bit following all but 0.</summary>
        private static readonly int[,] _mvdCodes = {
            { 1, 1 }, { 1, 2 }, { 1, 3 }, { 1, 4 }, { 3, 6 }, { 5, 7 }, { 4, 7 }, { 3, 7 }, { 11, 9 }, { 10, 9 }, { 9, 9 },
            { 17, 10 }, { 16, 10 }, { 15, 10 }, { 14, 10 }, { 13, 10 }, { 12, 10 }, { 11, 10 }, { 10, 10 }, { 9, 10 },
            { 8, 10 }, { 7, 10 }, { 6, 10 }, { 5, 10 }, { 4, 10 }, { 7, 11 }, { 6, 11 }, { 5, 11 }, { 4, 11 }, { 3, 11 },
            { 2, 11 }, { 3, 12 }, { 2, 12 } };

        /// <summary>Table 8: MCBPC of P pictures by the 9 bits from its start, for codes starting with '0'.</summary>
        private static readonly int[] MacroblockTypeTable = new int[256];
        /// <summary>
        /// Filled alongside MacroblockTypeTable by the static constructor: for the same 9-bit
        /// index, the CBPC and the number of bits the matched code takes. Indices no code fills
        /// stay zero in all three.
        /// </summary>
        private static readonly int[] MacroblockCountTable = new int[256];
        private static readonly int[] MacroblockBitsTable = new int[256];

        /// <summary>
        /// Fills the three tables so one 9-bit peek selects an MCBPC entry with a single index.
        /// Because every code written here starts with '0', a 9-bit value never exceeds 255, so 256
        /// slots suffice.
        /// </summary>
        static H263Encoder()
        {
            // MB type, CBPC, code, length (the code '1' of INTER with CBPC 0 and those of INTER4V+Q are read apart)
            int[] codes = {
                0, 1, 3, 4, 0, 2, 2, 4, 0, 3, 5, 6, 1, 0, 3, 3, 1, 1, 7, 7, 1, 2, 6, 7, 1, 3, 5, 9, 2, 0, 2, 3, 2, 1, 5, 7,
                2, 2, 4, 7, 2, 3, 5, 8, 3, 0, 3, 5, 3, 1, 4, 8, 3, 2, 3, 8, 3, 3, 3, 7, 4, 0, 4, 6, 4, 1, 4, 9, 4, 2, 3, 9,
                4, 3, 2, 9, (int)MacroBlockType.Stuffing, 0, 1, 9 };
            // Each entry is four ints (type, CBPC, code, length), so the index moves by four.
            for (int i = 0; i < codes.Length; i += 4)
            {
                // A code of length n is left-aligned in 9 bits, and every continuation of it fills
                // the next 1 << (9 - n) slots. For example, a length-4 code fills 32 consecutive
                // slots starting at code << 5, so any 9 bits that begin with that code find the
                // same entry.
                int first = codes[i + 2] << (9 - codes[i + 3]);
                for (int j = 0; j < 1 << (9 - codes[i + 3]); j++)
                {
                    MacroblockTypeTable[first + j] = codes[i];
                    MacroblockCountTable[first + j] = codes[i + 1];
                    MacroblockBitsTable[first + j] = codes[i + 3];
                }
            }
        }

        /// <summary>Reads one component of motion vector data with Table 14, in half samples.</summary>
        private int ReadMvdComponent(ref int value)
        {
            // Tries magnitudes 0 to 32 in order, peeking exactly the code length of each. The
            // first peek equal to the stored code wins, and at most 33 peeks are made.
            for (int magnitude = 0; magnitude <= 32; magnitude++)
            {
                int length = _mvdCodes[magnitude, 1];
                if (BitStream.PeekBits(length) == (uint)_mvdCodes[magnitude, 0])
                {
                    BitStream.SkipBits(length);
                    // Only after the code's bits are skipped is the sign read. Magnitude 0 has no
                    // sign bit, and a sign bit of 1 makes the value negative: magnitude 5 followed
                    // by 1 gives -5.
                    value = magnitude != 0 && BitStream.GetBit() != 0 ? -magnitude : magnitude;
                    return SuccessCode;
                }
            }
            // No entry matched, so no bits were consumed and value is left as it came in.
            ReportError("no MVD code");
            return ErrorCode;
        }

        /// <summary>Reads the horizontal and the vertical motion vector data (Table 14, f_code 1: half samples).</summary>
        private int ReadMotionDelta(ref int deltaX, ref int deltaY, int fcode)
        {
            // The vertical component is read only if the horizontal one succeeded. On failure
            // either delta may already hold a new value.
            if (ReadMvdComponent(ref deltaX) != SuccessCode || ReadMvdComponent(ref deltaY) != SuccessCode)
            {
                return ErrorCode;
            }
            return SuccessCode;
        }

        /// <summary>Adds motion vector data to a predicted vector; a component out of low..high is brought back
        /// into it by 64 half samples (the other vector the code stands for).</summary>
        private void AddMotionDelta(MotionVector vector, int deltaX, int deltaY, int low, int high)
        {
            int x = vector.dx + deltaX;
            int y = vector.dy + deltaY;
            // Wraps by 64 half samples when the sum leaves the range. With low -32 and high 31, a
            // prediction of 30 plus a delta of 5 gives 35, which becomes 35 - 64 = -29. A sum of
            // -40 becomes 24.
            vector.dx = (short)(x < low ? x + 64 : x > high ? x - 64 : x);
            vector.dy = (short)(y < low ? y + 64 : y > high ? y - 64 : y);
        }

        /// <summary>Reads motion vector data and adds it to the predicted <paramref name="vector"/>, within low..high.</summary>
        private int ClampMotionVector(MotionVector vector, int low, int high)
        {
            int deltaX = 0, deltaY = 0;
            // The third argument is passed as 1. On a read error the vector is not changed.
            if (ReadMotionDelta(ref deltaX, ref deltaY, 1) != SuccessCode)
            {
                return ErrorCode;
            }
            AddMotionDelta(vector, deltaX, deltaY, low, high);
            return SuccessCode;
        }

        /// <summary>
        /// Reads motion vector data in the unrestricted motion vector mode of PLUSPTYPE (Annex D.2): each component
        /// in the reversible code, then, after two differences of +1/2, the '1' that keeps a start code out.
        /// </summary>
        protected int ReadMvdComponents(ref int deltaX, ref int deltaY)
        {
            int[] delta = new int[2];
            for (int i = 0; i < 2; i++)
            {
                // A leading 1 codes a zero difference for this component. delta[i] stays 0 from
                // the array's creation.
                if (BitStream.GetBit() != 0)
                {
                    continue;
                }
                // Otherwise the code starts as binary 1x, with x the next bit. Each following 1 is
                // a continuation flag that shifts in one more bit, and a 0 ends the component.
                int code = 2 + (int)BitStream.GetBit();
                while (BitStream.GetBit() != 0)
                {
                    code = (code << 1) + (int)BitStream.GetBit();
                    // Stops a stream of continuation flags from growing the code without bound:
                    // 32768 caps the difference magnitude at 16383.
                    if (code >= 32768)
                    {
                        ReportError("bad motion vector data");
                        return ErrorCode;
                    }
                }
                // The last bit read is the sign and the bits above it are the magnitude. Bits
                // 0,0,0 give code 2, which is +1. Bits 0,1,0 give code 3, which is -1. Bits
                // 0,0,1,1,0 give code 5, which is -2.
                delta[i] = (code & 1) != 0 ? -(code >> 1) : code >> 1;
            }
            deltaX = delta[0];
            deltaY = delta[1];
            // Only the pair (+1, +1) is followed by the extra bit, which is skipped unread.
            if (deltaX == 1 && deltaY == 1)
            {
                BitStream.SkipBits(1);
            }
            return SuccessCode;
        }

        /// <summary>Predicts the vector of a macroblock with one vector (the median of those of the blocks left,
        /// above and above right; 6.1.1) and adds the motion vector data read.</summary>
        private int PredictMacroblockVector(Macroblock[] macroblocks, int index, int firstRow, int row, int column)
        {
            PictureHeader picture = VideoSeq.VideoPicture;
            int perRow = picture.MacroBlockPerRow;
            MotionVector[] current = macroblocks[index].mv;
            int result;
            // In the first row of a GOB that began with a header (firstRow), the macroblocks above
            // are not used. The only candidate is vector 1, the upper right block, of the left
            // macroblock, or zero in column 0.
            if (row == firstRow)
            {
                current[0].dx = column == 0 ? (short)0 : macroblocks[index - 1].mv[1].dx;
                current[0].dy = column == 0 ? (short)0 : macroblocks[index - 1].mv[1].dy;
            }
            else
            {
                // Blocks are numbered 0-3 as upper left, upper right, lower left, lower right,
                // matching the offsets in PredictRow. The candidates are thus the upper right
                // block to the left and the lower left blocks above and above right, with zero at
                // the picture's left or right edge.
                MotionVector left = column == 0 ? new MotionVector() : macroblocks[index - 1].mv[1];
                MotionVector above = macroblocks[index - perRow].mv[2];
                MotionVector aboveRight = column == perRow - 1 ? new MotionVector() : macroblocks[index - perRow + 1].mv[2];
                current[0].dx = MedianShort(left.dx, above.dx, aboveRight.dx);
                current[0].dy = MedianShort(left.dy, above.dy, aboveRight.dy);
            }
            // With PLUSPTYPE UMV the difference is added without wrapping. Otherwise
            // ClampMotionVector wraps the sum into -63..63 under the older UMV flag, or into
            // -32..31 with no unrestricted mode.
            if (picture.oppmodes.UMV != 0)
            {
                int deltaX = 0, deltaY = 0;
                result = ReadMvdComponents(ref deltaX, ref deltaY);
                current[0].dx = (short)(current[0].dx + deltaX);
                current[0].dy = (short)(current[0].dy + deltaY);
            }
            else if (picture.Modes.UMV != 0)
            {
                result = ClampMotionVector(current[0], -63, 63);
            }
            else
            {
                result = ClampMotionVector(current[0], -32, 31);
            }
            // Copies the vector to blocks 1-3. Later neighbours read mv[1] and mv[2] as
            // candidates, and PredictRow handles one-vector macroblocks like four-vector ones.
            for (int i = 1; i < 4; i++)
            {
                current[i].dx = current[0].dx;
                current[i].dy = current[0].dy;
            }
            return result;
        }

        /// <summary>Averages the prediction of a region with this vector into the prediction already in dst (the
        /// bidirectional part of a B block of a PB frame).</summary>
        private void PredictRegionByVector(byte[] src, int srcOffset, int srcStride, Dimensions region, byte[] dst, int dstOffset, int dstStride, MotionVector vector)
        {
            if (region.width <= 0 || region.height <= 0)
            {
                return;
            }
            // Only the half-sample phase of the vector is used here. srcOffset must already point
            // at the full-sample position it reaches.
            int phase = HalfPelPhase(vector.dx, vector.dy);
            for (int row = 0; row < region.height; row++, srcOffset += srcStride, dstOffset += dstStride)
            {
                for (int column = 0; column < region.width; column++)
                {
                    int s = srcOffset + column;
                    int value = src[s];
                    // Phase 1 averages horizontally, phase 2 vertically and phase 3 all four
                    // neighbours, rounding half up. Reading s + 1 or s + srcStride needs one extra
                    // column or row in src.
                    if (phase == 1) value = (src[s] + src[s + 1] + 1) >> 1;
                    else if (phase == 2) value = (src[s] + src[s + srcStride] + 1) >> 1;
                    else if (phase == 3) value = (src[s] + src[s + 1] + src[s + srcStride] + src[s + srcStride + 1] + 2) >> 2;
                    // Averages with what dst holds, rounding up: 100 there and 103 predicted store
                    // 102.
                    dst[dstOffset + column] = (byte)((dst[dstOffset + column] + value + 1) >> 1);
                }
            }
        }

        /// <summary>Adds a decoded residual block to the prediction in the picture where the block is coded.</summary>
        private void AddResidual(int coded, byte[] dst, int dstOffset, int dstStride, short[] coefficients, int coefficientOffset)
        {
            if (coded != 0)
            {
                StoreResidualBlock(dst, dstOffset, coefficients, coefficientOffset, dstStride);
            }
        }

        /// <summary>
        /// An 8x8 block predicted from the same place of another picture (the lower layer of an EI picture): copied,
        /// or, where coded, with its residual read (with the alternative INTER VLC where in use) and added.
        /// </summary>
        private void DecodeMacroBlock(int quant, int coded, byte[] src, int srcOffset, int srcStride, byte[] dst, int dstOffset, int dstStride, short[] coefficients, int rounding)
        {
            // An uncoded block is a plain 8x8 copy from the same position.
            if (coded == 0)
            {
                CopyRows8(src, srcOffset, srcStride, dst, dstOffset, dstStride);
                return;
            }
            int modQuant = VideoSeq.VideoPicture.oppmodes.modQuant;
            int last = 0;
            ClearBlockShortsAt(coefficients, 0);
            // With the alternative INTER VLC the coefficients are read into the second 64 shorts,
            // so coefficients needs at least 128 entries. They are then dequantized there and
            // moved into the first 64 by ScatterCoefficients.
            if (VideoSeq.VideoPicture.oppmodes.altInterVLC != 0)
            {
                ClearBlockShortsAt(coefficients, 64);
                // The escape decoder is tried only when the first decoder fails, and the block is
                // given up only if both fail. On that path dst is left unwritten.
                if (DecodeAltInterCoefficients(coefficients, 64, ref last, modQuant, VlcSelectorA) != OkResult
                    && DecodeAltInterCoefficientsEscape(coefficients, 64, ref last, 1, modQuant, VlcSelectorA) != OkResult)
                {
                    ReportError("bad coefficients of an upward predicted block");
                    return;
                }
                DequantizeCoefficients(coefficients, 64, last, quant, modQuant);
                ScatterCoefficients(coefficients, 64, coefficients, 0, last, VlcSelectorB);
            }
            else if (DecodeInterCoefficients(coefficients, 0, ref last, quant, modQuant) != OkResult)
            {
                ReportError("bad coefficients of an upward predicted block");
                return;
            }
            // The first 64 shorts now hold the transformed coefficients, and the call that follows
            // builds the output from src, dst and them.
            InverseTransformFull(coefficients, 0);
            PredictBlockHalfPel(coefficients, 0, 8, src, srcOffset, srcStride, dst, dstOffset, dstStride, 0, rounding);
        }

        #region deblocking filter (Annex J)

        /// <summary>Filters the horizontal edge along the top of a macroblock: luminance, then both chrominance.</summary>
        private void TransferBlockSet(byte[] y, int yOffset, int yStride, byte[] cb, int cbOffset, int cbStride, byte[] cr, int crOffset, int crStride, int quant, int chromaQuant)
        {
            // In each FilterEdge call here, the third argument is the step across the edge (one
            // row) and the fourth the step along it (one sample). The 16-sample luminance edge is
            // done as two 8-sample halves, at yOffset and yOffset + 8.
            FilterEdge(y, yOffset, yStride, 1, DeblockStrength[quant]);
            FilterEdge(y, yOffset + 8, yStride, 1, DeblockStrength[quant]);
            FilterEdge(cb, cbOffset, cbStride, 1, DeblockStrength[chromaQuant]);
            FilterEdge(cr, crOffset, crStride, 1, DeblockStrength[chromaQuant]);
        }

        /// <summary>Filters the vertical edge along the left of a macroblock: luminance, then both chrominance.</summary>
        private void CopyInterBlocks(byte[] y, int yOffset, int yStride, byte[] cb, int cbOffset, int cbStride, byte[] cr, int crOffset, int crStride, int quant, int chromaQuant)
        {
            // The same edges turned vertical: the step across is one sample and the step along is
            // a row. The luminance halves start at yOffset and eight rows lower.
            FilterEdge(y, yOffset, 1, yStride, DeblockStrength[quant]);
            FilterEdge(y, yOffset + 8 * yStride, 1, yStride, DeblockStrength[quant]);
            FilterEdge(cb, cbOffset, 1, cbStride, DeblockStrength[chromaQuant]);
            FilterEdge(cr, crOffset, 1, crStride, DeblockStrength[chromaQuant]);
        }

        /// <summary>Filters the vertical edge inside the luminance of a macroblock.</summary>
        private void ApplyPredictionRow(byte[] y, int yOffset, int yStride, int quant)
        {
            // The edge between the left and right luminance blocks, column 8, in its upper and
            // lower halves.
            FilterEdge(y, yOffset + 8, 1, yStride, DeblockStrength[quant]);
            FilterEdge(y, yOffset + 8 + 8 * yStride, 1, yStride, DeblockStrength[quant]);
        }

        /// <summary>Filters the horizontal edge inside the luminance of a macroblock (as soon as it is decoded).</summary>
        private void PredictBlockPair(byte[] y, int yOffset, int yStride, int quant)
        {
            // The edge between the upper and lower luminance blocks, row 8. PredictRow calls this
            // for each coded macroblock as soon as the macroblock is predicted.
            FilterEdge(y, yOffset + 8 * yStride, yStride, 1, DeblockStrength[quant]);
            FilterEdge(y, yOffset + 8 * yStride + 8, yStride, 1, DeblockStrength[quant]);
        }

        #endregion

        /// <summary>
        /// Decodes a P picture (5.3, 6) from the reference into VideoSeq.cFrame: GOB by GOB, each macroblock not
        /// coded (the same place of the reference), INTRA, or INTER with one or four vectors and the residual of its
        /// coded blocks. Each row of macroblocks is predicted once all its vectors are read, as overlapped motion
        /// compensation takes the vector of the macroblock to the right.
        /// </summary>
        private int DecodePicture(Picture reference)
        {
            PictureHeader picture = VideoSeq.VideoPicture;
            Picture current = VideoSeq.cFrame;
            Macroblock[] macroblocks = VideoSeq.MBinfo;
            DctBlock[] intraBlocks = VideoSeq.IntraPredBuff.block;
            int mbPerRow = picture.MacroBlockPerRow;
            int mbPerCol = picture.MacroBlockPerCol;
            int gobCount = picture.num_gobs_in_pic;
            int rowsPerGob = picture.RowsPerGOB;
            // Indexed by block 0-5: four luminance blocks, then Cb and Cr.
            int[] strides = { current.StepY, current.StepY, current.StepY, current.StepY, current.StepCb, current.StepCr };
            byte[][] planes = { current.PY, current.PY, current.PY, current.PY, current.PCb, current.PCr };
            int[] offsets = new int[6];
            // One 384-short buffer per column (6 blocks of 64) is allocated lazily and reused by
            // every row. patterns likewise holds the latest coded block pattern per column, so a
            // column's entry can still hold an earlier row's value.
            short[][] residuals = new short[mbPerRow][];
            int[] patterns = new int[mbPerRow];
            MacroBlockType mbType = MacroBlockType.Invalid;
            int cbpc = 0, cbpy = 0, intraMode = 0;
            int quant, chromaQuant;
            int mbIndex = 0, mbRow = 0, mbColumn = 0, firstRow = 0;
            int resync = 1;
            int result;

            // GOBboundary holds one entry per macroblock row and is cleared only when the
            // deblocking filter is on.
            if (picture.oppmodes.deblockFilt != 0)
            {
                ClearBuffer(VideoSeq.GOBboundary, 0, mbPerCol);
            }
            for (int gobIndex = 0; gobIndex < gobCount; gobIndex++)
            {
                picture.GobNumber = gobIndex;
                if (gobIndex != 0)
                {
                    resync = ParseGobHeader();
                    // A GOB number above 30, beyond the picture, or earlier than expected ends
                    // decoding with success. Rows not yet reached are left as they are.
                    if (picture.GobNumber > 30 || picture.GobNumber >= gobCount || picture.GobNumber < gobIndex)
                    {
                        return SuccessCode;
                    }
                    if (resync != 0)
                    {
                        // GOBs skipped before the header found are filled from the reference by
                        // MotionCompensate, and their rows in GOBboundary are set to 127. Decoding
                        // then continues from the header's GOB in this same iteration.
                        MotionCompensate(reference, current, mbPerRow, gobIndex * rowsPerGob, 0, (picture.GobNumber - gobIndex) * rowsPerGob * mbPerRow);
                        FillBytes2(127, VideoSeq.GOBboundary, gobIndex * rowsPerGob, (picture.GobNumber - gobIndex) * rowsPerGob);
                        gobIndex = picture.GobNumber;
                        mbIndex = gobIndex * rowsPerGob * mbPerRow;
                        // firstRow moves only when a header was found. After a GOB without a
                        // header, vector prediction keeps taking candidates from the rows above.
                        firstRow = gobIndex * rowsPerGob;
                        VideoSeq.GOBboundary[firstRow] = picture.oppmodes.ISD;
                    }
                }
                // Its arguments are the local rowsPerGob and the rows left below this GOB's start.
                // mbRow below is computed from picture.RowsPerGOB instead.
                CapReferenceToLimit(ref rowsPerGob, mbPerCol - gobIndex * rowsPerGob);
                // Each GOB starts again from the picture quantizer. With modified quantization,
                // the chrominance quantizer comes from quantTable.
                quant = chromaQuant = picture.PicQuant;
                if (picture.oppmodes.modQuant != 0)
                {
                    chromaQuant = quantTable[quant];
                }
                // After a GOB header, every intra DC predictor is set to -1, the same mark
                // ResetIntraPredictors writes.
                if (resync != 0 && picture.oppmodes.advIntra != 0)
                {
                    for (int i = 0; i < intraBlocks.Length; i++)
                    {
                        intraBlocks[i].dct_dc = -1;
                    }
                }
                for (int rowInGob = 0; rowInGob < rowsPerGob; rowInGob++)
                {
                    mbRow = gobIndex * picture.RowsPerGOB + rowInGob;
                    // Offsets point at the start of the current macroblock row: 16 luminance lines
                    // per row (stride << 4) and 8 chrominance lines.
                    offsets[0] = current.IpY + (strides[0] << 4) * mbRow;
                    offsets[1] = offsets[0] + 8;
                    offsets[2] = offsets[0] + 8 * strides[0];
                    offsets[3] = offsets[2] + 8;
                    offsets[4] = current.IpCb + 8 * strides[4] * mbRow;
                    offsets[5] = current.IpCr + 8 * strides[5] * mbRow;
                    for (mbColumn = 0; mbColumn < mbPerRow; mbColumn++, mbIndex++)
                    {
                        Macroblock macroblock = macroblocks[mbIndex];
                        int notCoded;
                        // A COD bit of 1 means not coded. Otherwise MCBPC is read, and stuffing
                        // repeats the COD bit and MCBPC until a real type arrives.
                        do
                        {
                            notCoded = (int)BitStream.GetBit();
                            if (notCoded != 0)
                            {
                                break;
                            }
                            if (ReadMacroblockType(ref mbType, ref cbpc, 0) != SuccessCode)
                            {
                                return RecoverRow(reference, mbRow, mbColumn, residuals, patterns);
                            }
                        }
                        while (mbType == MacroBlockType.Stuffing);

                        macroblock.quant = quant;
                        // Vectors are cleared for every macroblock, so a not-coded one is
                        // predicted by PredictRow with zero vectors and no residual.
                        ClearVectors(macroblock.mv);
                        if (notCoded != 0)
                        {
                            macroblock.type = MacroBlockType.NotCoded;
                            macroblock.not_coded = 1;
                            // Intra DC prediction is reset for this column even when advanced
                            // intra coding is off; ResetIntraPredictors checks that itself.
                            ResetIntraPredictors(intraBlocks, mbColumn);
                            Increment(ref VideoSeq.Statistic.nMB_NOTCODED);
                            continue;
                        }
                        macroblock.type = mbType;
                        macroblock.not_coded = 0;
                        bool intra = mbType == MacroBlockType.Intra || mbType == MacroBlockType.IntraQ;
                        if (picture.oppmodes.advIntra != 0)
                        {
                            if (intra)
                            {
                                ReadPredictorMode(ref intraMode);
                            }
                            else
                            {
                                ResetIntraPredictors(intraBlocks, mbColumn);
                            }
                        }
                        if (ReadVlcValue(ref cbpy) != SuccessCode)
                        {
                            return RecoverRow(reference, mbRow, mbColumn, residuals, patterns);
                        }
                        // The CBPY value read is inverted (15 - cbpy) for INTER macroblocks,
                        // except when the alternative INTER VLC is on and CBPC is 3.
                        if (!intra && (picture.oppmodes.altInterVLC == 0 || cbpc != 3))
                        {
                            cbpy = 15 - cbpy;
                        }
                        // With modified quantization ReadDquant supplies the chrominance
                        // quantizer; otherwise the delta changes picture.PicQuant and both use it.
                        // Either way the new picture.PicQuant carries on to later macroblocks of
                        // the GOB.
                        if (mbType == MacroBlockType.IntraQ || mbType == MacroBlockType.InterQ || mbType == MacroBlockType.Inter4VQ)
                        {
                            if (picture.oppmodes.modQuant != 0)
                            {
                                chromaQuant = ReadDquant();
                            }
                            else
                            {
                                ReadQuantizerDelta(ref picture.PicQuant);
                                chromaQuant = picture.PicQuant;
                            }
                            quant = macroblock.quant = picture.PicQuant;
                        }
                        // Bits 5-2 are luminance blocks 0-3 and bits 1-0 are Cb and Cr. cbpy 9 and
                        // cbpc 2 give 38: blocks 0 and 3 and Cb are coded.
                        patterns[mbColumn] = (cbpy << 2) + cbpc;
                        if (intra)
                        {
                            for (int i = 0; i < 6; i++)
                            {
                                // The multiply binds before the shift, so luminance moves by 16 *
                                // column and chrominance by 8 * column: column 3 adds 48 and 24.
                                // The loop below undoes this so offsets stay at the row start.
                                offsets[i] += 16 * mbColumn >> (i >> 2);
                            }
                            if (picture.oppmodes.advIntra != 0)
                            {
                                result = DecodeIntraMacroBlock(mbColumn, patterns[mbColumn], quant, chromaQuant, intraMode, planes, offsets, strides);
                            }
                            else
                            {
                                result = DecodeBlocks(patterns[mbColumn], quant, chromaQuant, planes, offsets, strides);
                            }
                            for (int i = 0; i < 6; i++)
                            {
                                offsets[i] -= 16 * mbColumn >> (i >> 2);
                            }
                        }
                        else
                        {
                            if (mbType == MacroBlockType.Inter4V || mbType == MacroBlockType.Inter4VQ)
                            {
                                result = PredictMotionVectors(macroblocks, mbIndex, firstRow, mbRow, mbColumn);
                            }
                            else
                            {
                                result = PredictMacroblockVector(macroblocks, mbIndex, firstRow, mbRow, mbColumn);
                            }
                            // Only vectors and coefficients are read here. The prediction and
                            // residual addition wait for PredictRow at the end of the row.
                            if (result == SuccessCode && DecodeInterBlocks(residuals[mbColumn] = residuals[mbColumn] ?? new short[384], 0, quant, chromaQuant, patterns[mbColumn]) != SuccessCode)
                            {
                                result = ErrorCode;
                            }
                        }
                        // RecoverRow's result becomes the picture's result.
                        if (result != SuccessCode)
                        {
                            ReportError("bad macroblock of a P picture");
                            return RecoverRow(reference, mbRow, mbColumn, residuals, patterns);
                        }
                    }
                    // Every column of the row has been read, so the whole row is predicted.
                    PredictRow(reference, mbRow, mbPerRow, residuals, patterns);
                }
            }
            // Once all GOBs are read, the stream is aligned to a byte. When deblocking is on,
            // DecodeMacroblocks runs on the finished picture, whose inner horizontal edges
            // PredictRow has already filtered.
            AlignToByte();
            if (picture.oppmodes.deblockFilt != 0)
            {
                DecodeMacroblocks(current);
            }
            return SuccessCode;
        }

        /// <summary>After an error in a row: predicts the macroblocks of the row read so far, then conceals or goes
        /// on as ResyncOrConceal does.</summary>
        private int RecoverRow(Picture reference, int mbRow, int mbColumn, short[][] residuals, int[] patterns)
        {
            // mbColumn is the failing column, so only the columns before it are predicted.
            PredictRow(reference, mbRow, mbColumn, residuals, patterns);
            return ResyncOrConceal(VideoSeq.VideoPicture.MacroBlockPerRow, VideoSeq.VideoPicture.MacroBlockPerCol, mbRow, mbColumn);
        }

        private void ResetIntraPredictors(DctBlock[] intraBlocks, int mbColumn)
        {
            if (VideoSeq.VideoPicture.oppmodes.advIntra != 0)
            {
                for (int k = 0; k < 6; k++)
                {
                    // Column c owns entries (c + 1) * 6 to (c + 1) * 6 + 5: column 0 resets
                    // entries 6-11.
                    intraBlocks[(mbColumn + 1) * 6 + k].dct_dc = -1;
                }
            }
        }

        /// <summary>
        /// Predicts the first <paramref name="count"/> macroblocks of a row of a P picture that are not INTRA from
        /// the reference, with their vectors kept inside the reference and its border (Annexes D and F: samples
        /// beyond the picture are its edge), adds their residuals and filters the edge inside each coded one.
        /// </summary>
        private void PredictRow(Picture reference, int mbRow, int count, short[][] residuals, int[] patterns)
        {
            PictureHeader picture = VideoSeq.VideoPicture;
            Picture current = VideoSeq.cFrame;
            Macroblock[] macroblocks = VideoSeq.MBinfo;
            int strideY = current.StepY;
            int strideC = current.StepCb;
            int rounding = picture.rtype;
            BlockBounds luma = new BlockBounds();
            // The bounds take in 16 luminance and 8 chrominance samples of border on each side.
            // For 11 x 9 macroblocks, that gives 208 x 176 luminance and 104 x 88 chrominance.
            luma.x = luma.y = -16;
            luma.width = picture.MacroBlockPerRow * 16 + 32;
            luma.height = picture.MacroBlockPerCol * 16 + 32;
            BlockBounds chroma = new BlockBounds();
            chroma.x = chroma.y = -8;
            chroma.width = luma.width >> 1;
            chroma.height = luma.height >> 1;
            MotionVector[] vectors = new MotionVector[4];
            InitVectorArray(vectors, 4);
            MotionVector chromaVector = new MotionVector();

            for (int column = 0; column < count; column++)
            {
                int index = mbRow * picture.MacroBlockPerRow + column;
                Macroblock macroblock = macroblocks[index];
                int x = column * 16;
                int y = mbRow * 16;
                int lumaOffset = current.IpY + y * strideY + x;
                int chromaOffset = current.IpCb + (y >> 1) * strideC + (x >> 1);
                // Not-coded macroblocks take pattern 0, because patterns[column] may still hold an
                // earlier row's value.
                int cbp = macroblock.not_coded != 0 ? 0 : patterns[column];
                // INTRA macroblocks were already written into the picture by DecodePicture and are
                // skipped here, apart from the filtering below.
                if (macroblock.type != MacroBlockType.Intra && macroblock.type != MacroBlockType.IntraQ)
                {
                    PredictFourSubblocks(macroblock.mv, vectors, luma, x, y, 8);
                    // Advanced prediction in either header turns on the overlapped path, which
                    // gets only the four luminance bits (cbp >> 2). Otherwise each 8x8 block uses
                    // its own vector and its residual at 64 * block, with bit 32 >> block marking
                    // it coded.
                    if (picture.oppmodes.advPred != 0 || picture.Modes.advPred != 0)
                    {
                        ReconstructBlocks(macroblocks, index, vectors, column, mbRow, luma, current.PY, lumaOffset, strideY, reference.PY, lumaOffset, strideY, cbp >> 2, residuals[column], 0);
                    }
                    else
                    {
                        for (int block = 0; block < 4; block++)
                        {
                            int offset = lumaOffset + (block & 1) * 8 + (block >> 1) * 8 * strideY;
                            PredictBlock8ByVector(reference.PY, offset, strideY, current.PY, offset, strideY, vectors[block], rounding);
                            AddResidual(cbp & (32 >> block), current.PY, offset, strideY, residuals[column], 64 * block);
                        }
                    }
                    // Four-vector macroblocks derive one chrominance vector from all four. The
                    // others take a rounded copy of the single vector.
                    if (macroblock.type == MacroBlockType.Inter4V || macroblock.type == MacroBlockType.Inter4VQ)
                    {
                        DeriveChromaVector(macroblock.mv, chromaVector);
                    }
                    else
                    {
                        CopyRoundedVector(macroblock.mv[0], chromaVector);
                    }
                    // The chrominance vector is kept within the 8-sample chrominance border before
                    // both Cb and Cr use it. Their residuals are at 256 and 320.
                    ClampVectorToBounds(chromaVector, chromaVector, chroma, x >> 1, y >> 1, 8);
                    PredictBlock8ByVector(reference.PCb, chromaOffset, strideC, current.PCb, chromaOffset, strideC, chromaVector, rounding);
                    AddResidual(cbp & 2, current.PCb, chromaOffset, strideC, residuals[column], 256);
                    PredictBlock8ByVector(reference.PCr, chromaOffset, current.StepCr, current.PCr, chromaOffset, current.StepCr, chromaVector, rounding);
                    AddResidual(cbp & 1, current.PCr, chromaOffset, current.StepCr, residuals[column], 320);
                }
                // The inner horizontal edge is filtered for every coded macroblock, INTRA ones
                // included.
                if (macroblock.not_coded == 0 && picture.oppmodes.deblockFilt != 0)
                {
                    PredictBlockPair(current.PY, lumaOffset, strideY, macroblock.quant);
                }
            }
        }
    }
}
