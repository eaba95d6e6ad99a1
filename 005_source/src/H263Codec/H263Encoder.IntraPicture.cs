/*
 * Decodes an intra-coded H.263 picture into the current frame, walking groups of blocks (GOBs),
 * macroblock rows and macroblocks in order, and recording each macroblock's quantizer. When a GOB
 * header jumps ahead, MotionCompensate fills the skipped macroblocks from the reference frame.
 * When a macroblock fails to parse, ResyncOrConceal either stops, finds a start code through
 * FindNextStartCode, or fills the rest of the picture the same way. PredictMotionVectors derives
 * forward and backward vectors from reference vectors scaled by the temporal distances trb and trd
 * plus an optional decoded delta. InitVectorArrays prepares the four-entry arrays it writes into,
 * and shared state lives in VideoSeq and BitStream.
 */
namespace H263Codec
{
    internal partial class H263Encoder : MotionCompensator
    {
        /// <summary>
        /// Returns SuccessCode when every GOB is read, or as soon as a GOB header carries a number
        /// above 30, past the last GOB, or behind the current one. Otherwise it returns whatever
        /// ResyncOrConceal gives for the first macroblock that fails to decode.
        /// </summary>
        private int DecodeIntraPicture()
        {
            int quant;
            int chromaQuant;
            int gobIndex;
            int mbColumn;
            int mbPerRow;
            int mbPerCol;
            int cbpc;
            int cbpy;
            int intraMode;
            Model.MacroBlockType mbType;
            int[] strides;
            int mbRow;
            byte[][] planes;
            int[] offsets;
            MediaCodec.MotionCore.PictureHeader picture;
            int resync;
            H263Codec2.Macroblock[] macroblocks;
            int mbIndex;
            H263Codec2.DctBlock[] intraBlocks;
            int strideY;
            int strideCb;
            int strideCr;
            int gobCount;
            int rowsPerGob;
            int rowInGob;
            int column;
            int skipped;
            int result;
            mbColumn = 0;
            cbpc = 0;
            cbpy = 0;
            intraMode = 0;
            mbType = Model.MacroBlockType.Invalid;
            strides = new int[6];
            mbRow = 0;
            planes = new byte[6][];
            offsets = new int[6];
            picture = VideoSeq.VideoPicture;
            // resync starts at 1, so the first GOB, which has no header, resets the intra
            // prediction buffer just as a resynced GOB does.
            resync = 1;
            macroblocks = VideoSeq.MBinfo;
            mbIndex = 0;
            intraBlocks = VideoSeq.IntraPredBuff.block;
            strideY = VideoSeq.cFrame.StepY;
            strideCb = VideoSeq.cFrame.StepCb;
            strideCr = VideoSeq.cFrame.StepCr;
            mbPerRow = VideoSeq.VideoPicture.MacroBlockPerRow;
            mbPerCol = VideoSeq.VideoPicture.MacroBlockPerCol;
            gobCount = VideoSeq.VideoPicture.num_gobs_in_pic;
            rowsPerGob = VideoSeq.VideoPicture.RowsPerGOB;
            // Entries 0 to 3 address the four 8x8 luma blocks of a 16x16 macroblock and share the
            // Y stride and plane; entries 4 and 5 are the Cb and Cr blocks.
            strides[0] = strides[1] = strides[2] = strides[3] = strideY;
            strides[4] = strideCb;
            strides[5] = strideCr;
            planes[0] = VideoSeq.cFrame.PY;
            planes[1] = VideoSeq.cFrame.PY;
            planes[2] = VideoSeq.cFrame.PY;
            planes[3] = VideoSeq.cFrame.PY;
            planes[4] = VideoSeq.cFrame.PCb;
            planes[5] = VideoSeq.cFrame.PCr;
            picture.GobNumber = 0;
            if (picture.oppmodes.deblockFilt != 0)
            {
                // GOBboundary holds one entry per macroblock row: cleared here, then set to 127
                // for skipped rows or to the ISD value at a resync row.
                ClearBuffer(VideoSeq.GOBboundary, 0, mbPerCol);
            }
            for (gobIndex = 0; gobIndex < gobCount; gobIndex++)
            {
                picture.GobNumber = gobIndex;
                if (gobIndex != 0)
                {
                    // Every GOB after the first starts with a header; ParseGobHeader may change
                    // picture.GobNumber, and a nonzero result is treated as a resync.
                    resync = ParseGobHeader();
                    if (picture.GobNumber > 30 || picture.GobNumber >= gobCount || picture.GobNumber < gobIndex)
                    {
                        return SuccessCode;
                    }
                    if (resync != 0)
                    {
                        // Example: at gobIndex 2 with a header for GOB 4, 1 row per GOB and 11
                        // macroblocks per row, 22 macroblocks from row 2, column 0 are copied from
                        // the reference frame, and decoding resumes at row 4, macroblock index 44.
                        skipped = (picture.GobNumber - gobIndex) * rowsPerGob * mbPerRow;
                        MotionCompensate(VideoSeq.rFrame, VideoSeq.cFrame, mbPerRow, gobIndex * rowsPerGob, 0, skipped);
                        mbRow = rowsPerGob * picture.GobNumber;
                        mbIndex = mbRow * mbPerRow;
                        FillBytes2(127, VideoSeq.GOBboundary, gobIndex * rowsPerGob, (picture.GobNumber - gobIndex) * rowsPerGob);
                        // Moving the loop counter keeps the GOB loop in step with the header
                        // number just read.
                        gobIndex = picture.GobNumber;
                        VideoSeq.GOBboundary[gobIndex * rowsPerGob] = picture.oppmodes.ISD;
                    }
                }
                // Passes the count of macroblock rows left from this GOB down as the limit for
                // rowsPerGob, which is changed in place and used for this GOB's row loop and later
                // skip counts.
                this.CapReferenceToLimit(ref rowsPerGob, mbPerCol - gobIndex * rowsPerGob);
                quant = chromaQuant = picture.PicQuant;
                if (picture.oppmodes.modQuant != 0)
                {
                    // With modified quantization, the chroma quantizer is looked up from the luma
                    // one instead of equalling it.
                    chromaQuant = quantTable[quant];
                }
                if (resync != 0 && picture.oppmodes.advIntra != 0)
                {
                    // The loop runs to mbPerRow inclusive, so mbPerRow + 1 column entries of six
                    // blocks each get their stored DC set to -1.
                    for (column = 0; column <= mbPerRow; column++)
                    {
                        intraBlocks[column * 6].dct_dc = -1;
                        intraBlocks[column * 6 + 1].dct_dc = -1;
                        intraBlocks[column * 6 + 2].dct_dc = -1;
                        intraBlocks[column * 6 + 3].dct_dc = -1;
                        intraBlocks[column * 6 + 4].dct_dc = -1;
                        intraBlocks[column * 6 + 5].dct_dc = -1;
                    }
                }
                for (rowInGob = 0; rowInGob < rowsPerGob; rowInGob++)
                {
                    mbRow = gobIndex * picture.RowsPerGOB + rowInGob;
                    // The row index uses picture.RowsPerGOB. Example: with strideY 176 and mbRow
                    // 2, block 0 starts 176 * 16 * 2 = 5632 bytes past IpY and block 2 a further
                    // 1408; chroma advances 8 lines per macroblock row.
                    offsets[0] = VideoSeq.cFrame.IpY + (strideY << 4) * mbRow;
                    offsets[1] = offsets[0] + 8;
                    offsets[2] = offsets[0] + 8 * strideY;
                    offsets[3] = offsets[2] + 8;
                    offsets[4] = VideoSeq.cFrame.IpCb + 8 * strideCb * mbRow;
                    offsets[5] = VideoSeq.cFrame.IpCr + 8 * strideCr * mbRow;
                    for (mbColumn = 0; mbColumn < mbPerRow; mbColumn++)
                    {
                        // Stuffing codes carry no macroblock, so reading repeats until a real type
                        // and its chroma pattern arrive.
                        do
                        {
                            if (this.ReadCoefficient(ref mbType, ref cbpc) != SuccessCode)
                            {
                                return this.ResyncOrConceal(mbPerRow, mbPerCol, mbRow, mbColumn);
                            }
                        }
                        while (mbType == Model.MacroBlockType.Stuffing);
                        if (picture.oppmodes.advIntra != 0)
                        {
                            this.ReadPredictorMode(ref intraMode);
                        }
                        if (this.ReadVlcValue(ref cbpy) != SuccessCode)
                        {
                            return this.ResyncOrConceal(mbPerRow, mbPerCol, mbRow, mbColumn);
                        }
                        // An IntraQ macroblock carries a quantizer change. Without modified
                        // quantization, the delta updates PicQuant and both quantizers follow it.
                        if (mbType == Model.MacroBlockType.IntraQ)
                        {
                            if (picture.oppmodes.modQuant != 0)
                            {
                                chromaQuant = this.ReadDquant();
                            }
                            else
                            {
                                this.ReadQuantizerDelta(ref picture.PicQuant);
                                chromaQuant = picture.PicQuant;
                            }
                            quant = picture.PicQuant;
                        }
                        if (picture.oppmodes.advIntra != 0)
                        {
                            // The coded block pattern packs cbpy above the two cbpc bits; for
                            // example, cbpy 10 and cbpc 1 give 41.
                            result = this.DecodeIntraMacroBlock(mbColumn, (cbpy << 2) + cbpc, quant, chromaQuant, intraMode, planes, offsets, strides);
                        }
                        else
                        {
                            result = this.DecodeBlocks((cbpy << 2) + cbpc, quant, chromaQuant, planes, offsets, strides);
                        }
                        if (result != SuccessCode)
                        {
                            this.ReportError(Text.Tables.XorStringDecoderC.Decode(289419368));
                            return this.ResyncOrConceal(mbPerRow, mbPerCol, mbRow, mbColumn);
                        }
                        // With deblocking on, PredictBlockPair runs on the luma plane at
                        // offsets[0] with this macroblock's quantizer.
                        if (picture.oppmodes.deblockFilt != 0)
                        {
                            this.PredictBlockPair(planes[0], offsets[0], strides[0], quant);
                        }
                        // Moves every block position one macroblock right: 16 luma samples and 8
                        // chroma samples.
                        offsets[0] += 16;
                        offsets[1] += 16;
                        offsets[2] += 16;
                        offsets[3] += 16;
                        offsets[4] += 8;
                        offsets[5] += 8;
                        // The running quantizer is written back so the next macroblock starts from
                        // it, and a byte copy is kept per macroblock.
                        picture.PicQuant = quant;
                        macroblocks[mbIndex].quant = (byte)quant;
                        mbIndex++;
                    }
                }
            }
            // Reading ends on a byte boundary, and the rowwise pass over the current frame runs
            // only after every macroblock is in place.
            this.AlignToByte();
            if (picture.oppmodes.deblockFilt != 0)
            {
                DecodeMacroblocksRowwise(VideoSeq.cFrame);
            }
            return SuccessCode;
        }

        /// <summary>
        /// Returns ErrorCode at once when stopOnErr is set. Otherwise it returns 0 if
        /// FindNextStartCode reports a start code; if not, it fills every macroblock from (mbRow,
        /// mbColumn) to the end of the picture from the reference frame and returns ErrorCode.
        /// </summary>
        private int ResyncOrConceal(int mbPerRow, int mbPerCol, int mbRow, int mbColumn)
        {
            int result;
            result = ErrorCode;
            if (BitStream.stopOnErr != 0)
            {
                return result;
            }
            if (this.FindNextStartCode() != 0)
            {
                return 0;
            }
            // Example: with 9 rows of 11 macroblocks and a failure at row 3, column 4, (9 - 3) *
            // 11 - 4 = 62 macroblocks are filled.
            this.MotionCompensate(VideoSeq.rFrame, VideoSeq.cFrame, mbPerRow, mbRow, mbColumn, (mbPerCol - mbRow) * mbPerRow - mbColumn);
            return result;
        }

        /// <summary>
        /// Scans from the current byte for a start code. Returns 1 at any bit offset where 17 bits
        /// read as sixteen zeros then a one. Returns 0 at a byte-aligned picture start code, after
        /// reaching the last two bytes, or at once when sorenson is set.
        /// </summary>
        private int FindNextStartCode()
        {
            int position;
            if (sorenson != 0)
            {
                return 0;
            }
            while (BitStream.GetBytePosition() < BitStream.GetLength() - 2)
            {
                position = BitStream.GetBytePosition();
                // Only a zero byte can begin a start code, so other bytes are passed over one at a
                // time.
                if (BitStream.bitstream[position] == 0)
                {
                    BitStream.SetBitPosition(8);
                    // Two zero bytes followed by a byte whose top six bits are 100000 form the
                    // 22-bit picture start code.
                    if (BitStream.bitstream[position] == 0 && BitStream.bitstream[position + 1] == 0 && (BitStream.bitstream[position + 2] & 252) == 128)
                    {
                        return 0;
                    }
                    // Steps back one byte and tries each of its eight bit offsets, so a code
                    // beginning inside the preceding byte is found; the same is then done for the
                    // zero byte itself.
                    BitStream.SetBytePosition(BitStream.GetBytePosition() - 1);
                    BitStream.SetBitPosition(8);
                    while (BitStream.GetBitPosition() >= 1)
                    {
                        if (BitStream.PeekBits(17) == 1u)
                        {
                            return 1;
                        }
                        BitStream.SetBitPosition(BitStream.GetBitPosition() - 1);
                    }
                    BitStream.SetBytePosition(BitStream.GetBytePosition() + 1);
                    BitStream.SetBitPosition(8);
                    while (BitStream.GetBitPosition() >= 1)
                    {
                        if (BitStream.PeekBits(17) == 1u)
                        {
                            return 1;
                        }
                        BitStream.SetBitPosition(BitStream.GetBitPosition() - 1);
                    }
                    // With the step below, a zero byte that starts no code moves the scan two
                    // bytes past it.
                    BitStream.SetBytePosition(BitStream.GetBytePosition() + 1);
                }
                BitStream.SetBytePosition(BitStream.GetBytePosition() + 1);
            }
            return 0;
        }

        /// <summary>
        /// Derives vectors for one macroblock, or for four blocks when fourVectors is nonzero, from
        /// referenceVectors scaled by trb/trd. Returns the delta-reading result, or SuccessCode
        /// when hasDelta is zero.
        /// </summary>
        private int PredictMotionVectors(MediaCodec.MotionCore.MotionVector[] referenceVectors, MediaCodec.MotionCore.MotionVector[] forwardVectors, MediaCodec.MotionCore.MotionVector[] backwardVectors, MediaCodec.MotionCore.MotionVector predictedVector, Model.MacroBlockType mbType, int hasDelta, int trd, int trb, int fourVectors)
        {
            int index;
            int count;
            int low;
            int high;
            int result;
            MediaCodec.MotionCore.PictureHeader picture;
            int deltaX;
            int deltaY;
            result = SuccessCode;
            picture = VideoSeq.VideoPicture;
            deltaX = 0;
            deltaY = 0;
            count = fourVectors != 0 ? 4 : 1;
            // Without the UMV mode flag the delta range is -32..31; with it the range is -63..63.
            // The range is passed only where AddMotionDelta is used.
            low = picture.Modes.UMV != 0 ? -63 : -32;
            high = picture.Modes.UMV != 0 ? 63 : 31;
            if (hasDelta != 0)
            {
                if (picture.oppmodes.UMV != 0)
                {
                    result = this.ReadMvdComponents(ref deltaX, ref deltaY);
                }
                else
                {
                    result = this.ReadMotionDelta(ref deltaX, ref deltaY, 1);
                }
            }
            if (mbType == Model.MacroBlockType.Forward)
            {
                forwardVectors[0] = predictedVector;
            }
            else
            {
                for (index = 0; index < count; index++)
                {
                    // Integer division truncates toward zero: a reference dx of 6 with trb 1 and
                    // trd 3 gives a forward dx of 2, and a dx of 5 gives 1.
                    forwardVectors[index].dx = (short)(referenceVectors[index].dx * trb / trd);
                    forwardVectors[index].dy = (short)(referenceVectors[index].dy * trb / trd);
                }
            }
            if (mbType == Model.MacroBlockType.Invalid)
            {
                for (index = 0; index < count; index++)
                {
                    if (picture.oppmodes.UMV != 0)
                    {
                        forwardVectors[index].dx = (short)(forwardVectors[index].dx + deltaX);
                        forwardVectors[index].dy = (short)(forwardVectors[index].dy + deltaY);
                    }
                    else
                    {
                        this.AddMotionDelta(forwardVectors[index], deltaX, deltaY, low, high);
                    }
                    // When the delta component is zero, the backward vector is the reference
                    // scaled by (trb - trd)/trd; for example, 6 with trb 1 and trd 3 gives -4.
                    // Otherwise it is the forward vector minus the reference.
                    backwardVectors[index].dx = (short)(deltaX != 0 ? forwardVectors[index].dx - referenceVectors[index].dx : (trb - trd) * referenceVectors[index].dx / trd);
                    backwardVectors[index].dy = (short)(deltaY != 0 ? forwardVectors[index].dy - referenceVectors[index].dy : (trb - trd) * referenceVectors[index].dy / trd);
                }
            }
            else if (mbType == Model.MacroBlockType.Interpolate)
            {
                // Interpolate applies no delta, so the forward vectors keep their plain scaled
                // values.
                for (index = 0; index < count; index++)
                {
                    backwardVectors[index].dx = (short)((trb - trd) * referenceVectors[index].dx / trd);
                    backwardVectors[index].dy = (short)((trb - trd) * referenceVectors[index].dy / trd);
                }
            }
            else
            {
                // Other types, Forward among them, add the delta to the first vector only.
                if (picture.oppmodes.UMV != 0)
                {
                    forwardVectors[0].dx = (short)(forwardVectors[0].dx + deltaX);
                    forwardVectors[0].dy = (short)(forwardVectors[0].dy + deltaY);
                }
                else
                {
                    this.AddMotionDelta(forwardVectors[0], deltaX, deltaY, low, high);
                }
            }
            return result;
        }

        /// <summary>
        /// Replaces the first count entries with new MotionVector values; the array must hold at
        /// least count entries.
        /// </summary>
        private void InitVectorArray(MediaCodec.MotionCore.MotionVector[] vectors, int count)
        {
            int index;
            for (index = 0; index < count; index++)
            {
                vectors[index] = new MediaCodec.MotionCore.MotionVector();
            }
        }

        /// <summary>
        /// Gives each of the six arrays four new entries, enough for the four-vector case in
        /// PredictMotionVectors.
        /// </summary>
        private void InitVectorArrays(MediaCodec.MotionCore.MotionVector[] first, MediaCodec.MotionCore.MotionVector[] second, MediaCodec.MotionCore.MotionVector[] third, MediaCodec.MotionCore.MotionVector[] fourth, MediaCodec.MotionCore.MotionVector[] fifth, MediaCodec.MotionCore.MotionVector[] sixth)
        {
            InitVectorArray(first, 4);
            InitVectorArray(second, 4);
            InitVectorArray(third, 4);
            InitVectorArray(fourth, 4);
            InitVectorArray(fifth, 4);
            InitVectorArray(sixth, 4);
        }
    }
}
