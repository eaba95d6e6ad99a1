/*
 * Reconstructs one picture from the bitstream, GOB by GOB and macroblock by macroblock, writing
 * into c_Frame and reading l_Frame as the reference. Each macroblock is handled in one of three
 * ways: copied from l_Frame when its not-coded bit is set, decoded as intra through
 * DecodeIntraMacroBlock or DecodeBlocks, or decoded block by block over the reference through
 * DecodeMacroBlock. When a GOB header names a later GOB, MotionCompensate fills the gap and all
 * write offsets are rebuilt for the new row. Advanced intra coding shares the DC predictor array
 * from VideoSeq.IntraPredBuff across neighbouring macroblocks. When the deblocking option is on,
 * each macroblock's luma goes to PredictBlockPair and the finished frame goes to
 * DecodeMacroblocksRowwise.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace H263Codec
{
    internal partial class H263Encoder : MotionCompensator
    {
        /// <summary>
        /// Returns SuccessCode after the last GOB or on a GOB number above 30. It returns ErrorCode
        /// as soon as a macroblock type, CBPY code or intra macroblock fails to decode, leaving the
        /// frame partly written. The six offsets Y_start, Cb_start, Cr_start and their L
        /// counterparts mark the top-left of the current macroblock in each plane and advance
        /// together, so every copy and decode reads and writes the same position in both frames.
        /// </summary>
        private int DecodeEiPicture(H263Codec2.FrameSet frames)
        {
            int status;
            int k;
            // neighborQ is handed to every DecodeMacroBlock call and is not otherwise touched
            // here.
            short[] neighborQ = new short[128];
            byte[] YfromY, CbfromCb, CrfromCr;
            byte[] LYfromY, LCbfromCb, LCrfromCr;
            int Y_start = 0;
            int Cb_start = 0;
            int Cr_start = 0;
            int LY_start = 0;
            int LCb_start = 0;
            int LCr_start = 0;
            // Row stride for each of the six blocks passed to the intra decoders: the four luma
            // blocks use the luma stride of c_Frame, then come the Cb and Cr strides.
            int[] LYT = new int[6];
            byte[][] @in = new byte[6][];
            int[] @or = new int[6];
            int row = 0;
            int col = 0;
            Model.MacroBlockType mode = Model.MacroBlockType.Invalid;
            int cbpy = 0;
            int cbpc = 0;
            int GQUANT;
            int QUANT = 0;
            H263Codec2.Macroblock[] mbInfo;
            int MB_count;
            int rowStart;
            MediaCodec.MotionCore.PictureHeader pic = VideoSeq.VideoPicture;
            // Starts at 1 so the first GOB, which has no header read, resets the advanced intra DC
            // predictors just like a GOB whose header was found.
            int gobHeaderFound = 1;
            int predMode = 0;
            int rowsPerGob, numGobs, GOB_count;
            H263Codec2.DctBlock[] Block = VideoSeq.IntraPredBuff.block;
            int macroBlockPerRow = pic.MacroBlockPerRow;
            int macroBlockPerCol = pic.MacroBlockPerCol;

            int YW_prev = frames.c_Frame.StepY;
            int YW = frames.l_Frame.StepY;
            int UVW_prev = frames.c_Frame.StepCb;
            int UVW = frames.l_Frame.StepCb;
            int VW_prev = frames.c_Frame.StepCr;
            int VW = frames.l_Frame.StepCr;

            YfromY = frames.c_Frame.PY;
            CbfromCb = frames.c_Frame.PCb;
            CrfromCr = frames.c_Frame.PCr;
            LYfromY = frames.l_Frame.PY;
            LCbfromCb = frames.l_Frame.PCb;
            LCrfromCr = frames.l_Frame.PCr;
            LYT[0] = LYT[1] = LYT[2] = LYT[3] = YW_prev;
            LYT[4] = UVW_prev;
            LYT[5] = VW_prev;
            GQUANT = pic.PicQuant;

            mbInfo = VideoSeq.MBinfo;
            MB_count = 0;

            pic.GobNumber = 0;
            numGobs = pic.num_gobs_in_pic;
            rowsPerGob = pic.RowsPerGOB;
            rowStart = 0;
            // GOBboundary is indexed by macroblock row and is cleared for macroBlockPerCol entries
            // only when deblocking is on.
            if (pic.oppmodes.deblockFilt != 0)
            {
                ClearBuffer(VideoSeq.GOBboundary, 0, macroBlockPerCol);
            }

            for (GOB_count = 0; GOB_count < numGobs; GOB_count++)
            {
                pic.GobNumber = GOB_count;
                if (GOB_count != 0)
                {
                    gobHeaderFound = ParseGobHeader();
                    // A GOB number above 30 ends decoding early with SuccessCode, skipping the
                    // byte alignment and the whole-frame deblocking done at the end.
                    if (pic.GobNumber > 30)
                    {
                        return SuccessCode;
                    }
                    if (gobHeaderFound != 0)
                    {
                        /* Conceal the macroblocks lost between the last decoded one and the new GOB. */
                        row = GOB_count * rowsPerGob;
                        col = 0;
                        // With row at the start of the expected GOB and col at 0, this counts the
                        // macroblocks in the GOBs that were jumped over; for example, 1 row per
                        // GOB, 11 macroblocks per row, expected GOB 3 and header GOB 5 give (5 -
                        // 3) * 11 = 22.
                        int skipped = (pic.GobNumber * rowsPerGob - row) * macroBlockPerRow - col;
                        MotionCompensate(frames.l_Frame, frames.c_Frame, macroBlockPerRow, row, col, skipped);
                        row = rowsPerGob * pic.GobNumber;
                        col = 0;
                        YfromY = frames.c_Frame.PY;
                        // Plane offsets are rebuilt from the new row: each macroblock row spans 16
                        // luma lines or 8 chroma lines, so a row starts at stride * 16 or stride *
                        // 8.
                        Y_start = (YW_prev << 4) * row;
                        CbfromCb = frames.c_Frame.PCb;
                        Cb_start = (UVW_prev << 3) * row;
                        CrfromCr = frames.c_Frame.PCr;
                        Cr_start = (VW_prev << 3) * row;
                        LYfromY = frames.l_Frame.PY;
                        LY_start = (YW << 4) * row;
                        LCbfromCb = frames.l_Frame.PCb;
                        LCb_start = (UVW << 3) * row;
                        LCrfromCr = frames.l_Frame.PCr;
                        LCr_start = (VW << 3) * row;

                        mbInfo = VideoSeq.MBinfo;
                        MB_count = row * macroBlockPerRow;
                        // Rows of the skipped GOBs are given the value 127 in GOBboundary, and the
                        // first row of the resumed GOB is set to 1 just below.
                        FillBytes2(127, VideoSeq.GOBboundary, GOB_count * rowsPerGob, (pic.GobNumber - GOB_count) * rowsPerGob);
                        // The loop counter jumps to the GOB named in the header, so the for loop
                        // carries on after it and the skipped GOBs are not decoded again.
                        GOB_count = pic.GobNumber;
                        rowStart = GOB_count * rowsPerGob;
                        VideoSeq.GOBboundary[rowStart] = 1;
                    }
                }

                // Quantizers are reset from pic.PicQuant at each GOB. GQUANT drives luma and QUANT
                // drives chroma; with modified quantization, QUANT comes from quantTable instead.
                GQUANT = QUANT = pic.PicQuant;
                if (pic.oppmodes.modQuant != 0)
                {
                    QUANT = quantTable[GQUANT];
                }
                // rowsPerGob is passed by reference with the count of macroblock rows left from
                // this GOB down, and the row loop below runs on whatever value it leaves.
                CapReferenceToLimit(ref rowsPerGob, macroBlockPerCol - GOB_count * rowsPerGob);

                if (gobHeaderFound != 0 && pic.oppmodes.advIntra != 0)
                {
                    // The loop runs to macroBlockPerRow inclusive because predictor slots are
                    // indexed by column plus one, with slot 0 sitting left of the first column; -1
                    // is the same marker written for not-coded and non-intra macroblocks.
                    for (k = 0; k <= macroBlockPerRow; k++)
                    {
                        Block[k * 6].dct_dc = -1;
                        Block[k * 6 + 1].dct_dc = -1;
                        Block[k * 6 + 2].dct_dc = -1;
                        Block[k * 6 + 3].dct_dc = -1;
                        Block[k * 6 + 4].dct_dc = -1;
                        Block[k * 6 + 5].dct_dc = -1;
                    }
                }

                for (row = 0; row < rowsPerGob; row++)
                {
                    for (col = 0; col < macroBlockPerRow; col++)
                    {
                        int notCoded;
                        // A set bit means not coded. Otherwise a macroblock type and CBPC are
                        // read, and a stuffing type repeats the read starting from the next
                        // not-coded bit.
                        do
                        {
                            notCoded = (int)BitStream.GetBit();
                            if (notCoded != 0)
                            {
                                break;
                            }
                            if (ReadInterMbType(ref mode, ref cbpc) != SuccessCode)
                            {
                                return ErrorCode;
                            }
                        } while (mode == Model.MacroBlockType.Stuffing);

                        if (notCoded != 0)
                        {
                            /* Not coded: take the macroblock over from the reference frame. */
                            CopyRows16(LYfromY, LY_start, YW, YfromY, Y_start, YW_prev);
                            CopyRows8(LCbfromCb, LCb_start, UVW, CbfromCb, Cb_start, UVW_prev);
                            CopyRows8(LCrfromCr, LCr_start, VW, CrfromCr, Cr_start, VW_prev);
                            mbInfo[MB_count].type = Model.MacroBlockType.NotCoded;
                            mode = Model.MacroBlockType.NotCoded;
                            // A not-coded macroblock leaves no DC values to predict from, so its
                            // six predictor slots are marked -1.
                            if (pic.oppmodes.advIntra != 0)
                            {
                                for (k = 0; k < 6; k++)
                                {
                                    Block[(col + 1) * 6 + k].dct_dc = -1;
                                }
                            }
                            Increment(ref VideoSeq.Statistic.nMB_NOTCODED);
                        }
                        else
                        {
                            if (pic.oppmodes.advIntra != 0)
                            {
                                if (mode == Model.MacroBlockType.Intra || mode == Model.MacroBlockType.IntraQ)
                                {
                                    // For intra macroblocks the prediction mode is read before
                                    // CBPY; other macroblocks mark their predictor slots -1
                                    // instead.
                                    ReadPredictorMode(ref predMode);
                                }
                                else
                                {
                                    for (k = 0; k < 6; k++)
                                    {
                                        Block[(col + 1) * 6 + k].dct_dc = -1;
                                    }
                                }
                            }

                            if (ReadVlcValue(ref cbpy) != SuccessCode)
                            {
                                return ErrorCode;
                            }

                            // With modified quantization, ReadDquant yields the new QUANT
                            // directly. Otherwise the delta updates pic.PicQuant, which also
                            // carries into later macroblocks and into the next GOB's reset.
                            if (mode == Model.MacroBlockType.IntraQ || mode == Model.MacroBlockType.InterQ)
                            {
                                if (pic.oppmodes.modQuant != 0)
                                {
                                    QUANT = ReadDquant();
                                }
                                else
                                {
                                    ReadQuantizerDelta(ref pic.PicQuant);
                                    QUANT = pic.PicQuant;
                                }
                                GQUANT = pic.PicQuant;
                            }

                            // The six destinations are the four 8x8 luma quadrants (at Y_start, 8
                            // to the right, 8 lines down, and both), then the Cb and Cr blocks.
                            if (mode == Model.MacroBlockType.Intra || mode == Model.MacroBlockType.IntraQ)
                            {
                                @in[0] = YfromY;
                                @in[1] = YfromY;
                                @in[2] = YfromY;
                                @in[3] = YfromY;
                                @in[4] = CbfromCb;
                                @in[5] = CrfromCr;
                                @or[0] = Y_start;
                                @or[1] = Y_start + 8;
                                @or[2] = Y_start + 8 * YW_prev;
                                @or[3] = Y_start + 8 * YW_prev + 8;
                                @or[4] = Cb_start;
                                @or[5] = Cr_start;
                                if (pic.oppmodes.advIntra != 0)
                                {
                                    // The coded block pattern packs CBPY into the high four bits
                                    // and CBPC into the low two; for example, CBPY 1010 and CBPC
                                    // 01 give 101001, which is 41.
                                    status = DecodeIntraMacroBlock(col, (cbpy << 2) + cbpc, GQUANT, QUANT, predMode, @in, @or, LYT);
                                }
                                else
                                {
                                    status = DecodeBlocks((cbpy << 2) + cbpc, GQUANT, QUANT, @in, @or, LYT);
                                }
                                if (status != SuccessCode)
                                {
                                    ReportError(App.Metadata.Names.TextDecoder.DecodeText(289419370));
                                    return ErrorCode;
                                }
                            }
                            else
                            {
                                // With no luma blocks coded, the luma is copied from l_Frame.
                                // Otherwise each 8x8 quadrant goes through DecodeMacroBlock with
                                // its CBPY bit (8 top-left, 4 top-right, 2 bottom-left, 1
                                // bottom-right), reading l_Frame and writing c_Frame.
                                if (cbpy == 0)
                                {
                                    CopyRows16(LYfromY, LY_start, YW, YfromY, Y_start, YW_prev);
                                }
                                else
                                {
                                    DecodeMacroBlock(GQUANT, cbpy & 8, LYfromY, LY_start, YW, YfromY, Y_start, YW_prev, neighborQ, 0);
                                    DecodeMacroBlock(GQUANT, cbpy & 4, LYfromY, LY_start + 8, YW, YfromY, Y_start + 8, YW_prev, neighborQ, 0);
                                    DecodeMacroBlock(GQUANT, cbpy & 2, LYfromY, LY_start + 8 * YW, YW, YfromY, Y_start + 8 * YW_prev, YW_prev, neighborQ, 0);
                                    DecodeMacroBlock(GQUANT, cbpy & 1, LYfromY, LY_start + 8 + 8 * YW, YW, YfromY, Y_start + 8 + 8 * YW_prev, YW_prev, neighborQ, 0);
                                }
                                // Chroma is always passed to DecodeMacroBlock, with CBPC bit 2 for
                                // Cb and bit 1 for Cr, and uses QUANT rather than GQUANT.
                                DecodeMacroBlock(QUANT, cbpc & 2, LCbfromCb, LCb_start, UVW, CbfromCb, Cb_start, UVW_prev, neighborQ, 0);
                                DecodeMacroBlock(QUANT, cbpc & 1, LCrfromCr, LCr_start, VW, CrfromCr, Cr_start, VW_prev, neighborQ, 0);
                            }
                        }

                        if (pic.oppmodes.deblockFilt != 0)
                        {
                            PredictBlockPair(YfromY, Y_start, YW_prev, GQUANT);
                        }

                        Y_start += 16;
                        Cr_start += 8;
                        Cb_start += 8;
                        LY_start += 16;
                        LCr_start += 8;
                        LCb_start += 8;
                        MB_count++;
                    }

                    // Together with the 16 bytes added per macroblock, this lands the offset 16
                    // lines below the row's start when the stride S equals 16 * n + 32 *
                    // H263_NUM_EXT_MB for n macroblocks per row: start + 16n + 32 *
                    // H263_NUM_EXT_MB + 15S = start + 16S. Chroma does the same with 8 lines.
                    Y_start += 2 * H263_NUM_EXT_MB * 16 + (YW_prev << 4) - YW_prev;
                    Cb_start += 2 * H263_NUM_EXT_MB * 8 + (UVW_prev << 3) - UVW_prev;
                    Cr_start += 2 * H263_NUM_EXT_MB * 8 + (VW_prev << 3) - VW_prev;
                    LY_start += 2 * H263_NUM_EXT_MB * 16 + (YW << 4) - YW;
                    LCb_start += 2 * H263_NUM_EXT_MB * 8 + (UVW << 3) - UVW;
                    LCr_start += 2 * H263_NUM_EXT_MB * 8 + (VW << 3) - VW;
                }
            }

            // After the last GOB the reader is aligned to a byte boundary, and with deblocking on
            // the whole frame is passed row by row to DecodeMacroblocksRowwise.
            AlignToByte();
            if (pic.oppmodes.deblockFilt != 0)
            {
                DecodeMacroblocksRowwise(frames.c_Frame);
            }
            return SuccessCode;
        }
    }
}
