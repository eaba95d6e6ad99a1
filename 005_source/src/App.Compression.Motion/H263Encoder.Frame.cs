using H263Codec2;
using MediaCodec.MotionCore;
using App.Sampling.SyncSamples;

namespace App.Compression.Motion
{
    /// <summary>
    /// The encoder's set-up, the frame it is handed and the picture layer around the macroblocks: picture header,
    /// GOB headers, the end of a picture, and loading and predicting INTRA blocks.
    /// </summary>
    internal sealed partial class H263Encoder : H263Codec.MotionCompensator
    {
        /// <summary>Average of 1/quantiser over the coded pictures (rate control).</summary>
        private float any;

        /// <summary>
        /// Parameters are checked before anything is allocated. initialized is set only on success,
        /// at the end.
        /// </summary>
        private Model.DecodeStatus InitializeEncoder(Model.EncoderParams parameters)
        {
            Model.DecodeStatus status = ValidateParameters(parameters);
            if (status != Model.DecodeStatus.H263_STS_NOERR)
                return status;

            InitializeTables();

            lumaWidth = parameters.Width;
            height = parameters.Height;
            // Macroblock counts round up: a width of 176 gives 11 columns and 180 gives 12.
            blockCount = (lumaWidth + 15) >> 4;
            mbHeight = (height + 15) >> 4;
            int mbTotal = blockCount * mbHeight;

            bFrameInterval = parameters.IPicdist;
            pPicDistance = parameters.PPicdist;
            // A PPicdist of 1 means no B pictures; this count sizes the B queue below.
            bFrameCount = parameters.PPicdist - 1;
            frameCounter = 0;
            lastIntraFrame = -bFrameInterval; /* the first picture is an I picture */
            gobCount = -1;

            dctCoefCount = parameters.quantIPic;
            alternateQuant = parameters.quantPPic;
            nextQuant = parameters.quantBPic;
            rateAccumulator = parameters.GOBheaders;
            SkipResidual = parameters.calcPSNR;
            codedBlocks = parameters.MEaccuracy;
            codingMode = parameters.MEalgorithm;
            runCount = parameters.PPicsearchWidth;
            levelCount = parameters.PPicsearchHeight;
            // Sizes grow with the search range: a runCount and levelCount of 16 need 33 * 33 * 4 =
            // 4,356 ints.
            scratchBuffer = new int[(2 * runCount + 1) * (2 * levelCount + 1) * 4];
            // SceneChangeThreshold is a percentage of all macroblocks. Multiplying before dividing
            // keeps precision: 99 macroblocks at 50 give 49.
            maxMbIndex = mbTotal * parameters.SceneChangeThreshold / 100;

            /* pictures: the current one, the forward reference, the backward reference and the B queue */
            blockBuffers = new Picture[3 + bFrameCount];
            for (int i = 0; i < blockBuffers.Length; i++)
            {
                blockBuffers[i] = new Picture(lumaWidth, height);
                blockBuffers[i].Allocate();
            }
            // Planes carry a border of H263_NUM_EXT_MB macroblocks on each side. With 11
            // macroblocks across and a border of one, the luma stride is 13 * 16 = 208 and the
            // chroma stride is half that.
            frameIndex = H263Codec.H263Encoder.H263_NUM_EXT_MB * 16;
            lumaStride = (blockCount + 2 * H263Codec.H263Encoder.H263_NUM_EXT_MB) * 16;
            chromaStride = lumaStride >> 1;
            bitsWritten = blockBuffers[0].PredOffsetY;
            chromaOrigin = blockBuffers[0].PredOffsetCb;
            currentRefIndex = 0;
            mbCols = 1;
            bRefIndex = 2;
            gobIndex = 2;
            mbRowIndex = 0;
            lumaBlocks = new byte[6][];
            chromaBlocks = new byte[6][];

            /* macroblocks, each block knowing its left (A) and upper (C) neighbour for advanced INTRA prediction */
            int[] leftBlock = { 1, 0, 3, 2, 4, 5 };
            int[] aboveBlock = { 2, 3, 0, 1, 4, 5 };
            macroblocks = new Macroblock[mbTotal];
            for (int mb = 0; mb < mbTotal; mb++)
            {
                macroblocks[mb] = new Macroblock(true);
                for (int block = 0; block < 6; block++)
                {
                    MacroblockPredictionState state = macroblocks[mb].block[block];
                    // Luma blocks 0 to 3 lie in raster order. Blocks 1 and 3 therefore find their
                    // left neighbour in the same macroblock, and blocks 0 and 2 find it in the
                    // macroblock to the left. Chroma uses the same block of that neighbour. -1
                    // marks the first column, which has no left neighbour.
                    state.predAmc = (block == 1 || block == 3) ? mb : (mb % blockCount != 0 ? mb - 1 : -1);
                    state.predAb = leftBlock[block];
                    // Above neighbours work the same way: blocks 2 and 3 use 0 and 1 of the same
                    // macroblock, and blocks 0 and 1 use 2 and 3 of the row above. -1 marks the
                    // first row.
                    state.predCmc = (block == 2 || block == 3) ? mb : (mb >= blockCount ? mb - blockCount : -1);
                    state.predCb = aboveBlock[block];
                }
            }

            /* picture layer: GOBs of 1, 2 or 4 macroblock rows by picture height */
            QuantSettings = new PictureHeader();
            QuantSettings.PicWidth = lumaWidth;
            QuantSettings.PicHeight = height;
            QuantSettings.AdvIntra = parameters.advIntra;
            QuantSettings.AdvPred = parameters.advPred;
            QuantSettings.DeblockFilter = parameters.deblockFilt;
            QuantSettings.ModQuant = parameters.modQuant;
            QuantSettings.UMV = parameters.UMV;
            QuantSettings.num_MBrows_in_gob = height > 800 ? 4 : height > 400 ? 2 : 1;
            // The GOB count rounds up: 576 lines give 36 macroblock rows, grouped as 18 GOBs of
            // two rows.
            QuantSettings.num_gobs_in_pic = (mbHeight + QuantSettings.num_MBrows_in_gob - 1) / QuantSettings.num_MBrows_in_gob;
            rateController = new PictureDecodeState(QuantSettings.num_gobs_in_pic, mbTotal);

            /* timing: TimeIncrement / TimeResolution s is one tick of the picture clock (CIF's 1001/30000 s by
               default); the temporal reference steps by the ticks between two frames at the frame rate */
            int ticks = 1;
            if (parameters.framerate > 0)
                ticks = Maximum(1, (int)(parameters.TimeResolution / ((double)parameters.TimeIncrement * parameters.framerate) + 0.5));
            QuantSettings.temporal_reference_increment = ticks;
            motionField = new VolHeader();
            motionField.fixed_pic_time_increment = ticks * parameters.TimeIncrement;
            currentTime = encodedTimeHigh = 0;

            /* rate control */
            resyncFlag = parameters.RateControl;
            bitRate = parameters.BitRate;
            mvPredY = parameters.FrameSkip;
            // This is the bit budget per frame, and the long product avoids int overflow: 64,000
            // bit/s over 2 * 1001 / 30000 s gives 4,270.
            bitBudget = (int)((long)parameters.BitRate * motionField.fixed_pic_time_increment / parameters.TimeResolution);
            bitsSpent = bitsTotal = 0;
            quantEstimate = dctCoefCount;
            any = 1f / quantEstimate;
            psnrLuma = bitBudget;
            psnrFrames = 10;
            gobHeaderBits = 100;
            mbCount = 10;
            headerFlag = 0;
            codeBits = lumaWidth * height * 12; /* a picture is not expected to take more than its samples */

            BitStream = new BitReader(parameters.bsBuffer);
            initialized = true;
            return Model.DecodeStatus.H263_STS_NOERR;
        }

        /// <summary>
        /// Codes the frame in inputFrame, planar YV12 (Y, then Cr, then Cb, each row after row), into BitStream.
        /// </summary>
        private void EncodeFrame()
        {
            // Input rows are packed with no padding, so source just advances by each row's width.
            // Each row lands past the border at bitsWritten or chromaOrigin. Chroma sizes are
            // halved rounding down.
            Picture picture = blockBuffers[currentRefIndex];
            int chromaWidth = lumaWidth >> 1;
            int chromaHeight = height >> 1;
            int source = 0;
            for (int row = 0; row < height; row++, source += lumaWidth)
                CopyBytes(inputFrame, source, picture.PlaneY, bitsWritten + row * lumaStride, lumaWidth);
            for (int row = 0; row < chromaHeight; row++, source += chromaWidth)
                CopyBytes(inputFrame, source, picture.PlaneCr, chromaOrigin + row * chromaStride, chromaWidth);
            for (int row = 0; row < chromaHeight; row++, source += chromaWidth)
                CopyBytes(inputFrame, source, picture.PlaneCb, chromaOrigin + row * chromaStride, chromaWidth);

            EncodePicture(0);
            if (bFrameCount == 0)
                AdvanceFrame(); /* with B pictures EncodePicture counts the frames itself */
        }

        private void AdvanceFrame()
        {
            frameCounter++;
        }

        /// <summary>
        /// Writes the picture header: PSC, TR, PTYPE and, when an option of H.263 version 2 or a custom picture size
        /// is in use, PLUSPTYPE; then PQUANT, CPM and PEI.
        /// </summary>
        private void PreparePicture()
        {
            PictureHeader picture = QuantSettings;
            int format = 6; /* custom */
            // Only the five standard sizes have their own code. Any other size is coded as custom,
            // which forces PLUSPTYPE.
            if (picture.PicWidth == 128 && picture.PicHeight == 96) format = 1;
            else if (picture.PicWidth == 176 && picture.PicHeight == 144) format = 2;
            else if (picture.PicWidth == 352 && picture.PicHeight == 288) format = 3;
            else if (picture.PicWidth == 704 && picture.PicHeight == 576) format = 4;
            else if (picture.PicWidth == 1408 && picture.PicHeight == 1152) format = 5;
            // The rounding type and these options can only be signalled through PLUSPTYPE.
            bool plusType = format == 6 || picture.UMV > 1 || picture.AdvIntra != 0 || picture.DeblockFilter != 0
                || picture.ModQuant != 0 || picture.pic_rounding_type != 0;

            BitStream.PutBits(0x20, 22); /* PSC */
            // TR keeps only its low 8 bits, so it wraps after 255.
            BitStream.PutBits(picture.temporal_reference & 255, 8);
            BitStream.PutBits(0x10, 5); /* PTYPE: marker, 0, no split screen, camera or freeze release */
            if (!plusType)
            {
                BitStream.PutBits(format, 3);
                BitStream.PutBits(picture.picture_coding_type == Model.PictureType.IPicture ? 0 : 1, 1);
                BitStream.PutBits(picture.UMV != 0 ? 1 : 0, 1);
                BitStream.PutBits(0, 1); /* SAC */
                BitStream.PutBits(picture.AdvPred, 1);
                BitStream.PutBits(0, 1); /* PB frames */
                BitStream.PutBits(picture.PicQuant, 5);
                BitStream.PutBits(0, 1); /* CPM */
            }
            else
            {
                BitStream.PutBits(7, 3); /* extended PTYPE */
                BitStream.PutBits(1, 3); /* UFEP: OPPTYPE follows */
                BitStream.PutBits(format, 3);
                BitStream.PutBits(picture.PCF, 1);
                BitStream.PutBits(picture.UMV != 0 ? 1 : 0, 1);
                BitStream.PutBits(0, 1); /* SAC */
                BitStream.PutBits(picture.AdvPred, 1);
                BitStream.PutBits(picture.AdvIntra, 1);
                BitStream.PutBits(picture.DeblockFilter, 1);
                BitStream.PutBits(0, 4); /* slice structure, reference picture selection, independent segments, alternative INTER VLC */
                BitStream.PutBits(picture.ModQuant, 1);
                BitStream.PutBits(8, 4);
                BitStream.PutBits(picture.picture_coding_type == Model.PictureType.IPicture ? 0 : 1, 3); /* MPPTYPE */
                BitStream.PutBits(0, 2); /* no resampling, no reduced resolution */
                BitStream.PutBits(picture.pic_rounding_type, 1);
                BitStream.PutBits(1, 3);
                BitStream.PutBits(0, 1); /* CPM */
                if (format == 6)
                {
                    BitStream.PutBits(2, 4); /* CPFMT: 12:11 pixels */
                    // The custom size is sent in units of 4 samples, with the width less one, so
                    // 320 by 240 is sent as 79 and 60. Both values must fit in 9 bits.
                    BitStream.PutBits((picture.PicWidth >> 2) - 1, 9);
                    BitStream.PutBits(1, 1);
                    BitStream.PutBits(picture.PicHeight >> 2, 9);
                }
                if (picture.UMV != 0)
                {
                    if (picture.UMV == 3)
                        BitStream.PutBits(1, 2); /* UUI: unlimited */
                    else
                        BitStream.PutBits(1, 1);
                }
                BitStream.PutBits(picture.PicQuant, 5);
            }
            BitStream.PutBits(0, 1); /* PEI */
        }

        /// <summary>
        /// Writes a GOB header, byte aligned: GBSC, GN, GFID and GQUANT.
        /// </summary>
        private void WriteGobHeader(int gob)
        {
            // Zero bits pad to the byte boundary so that GBSC starts byte aligned.
            if (BitStream.BitOffset() != 0)
                BitStream.PutBits(0, 8 - BitStream.BitOffset());
            QuantSettings.GobNumber = gob;
            BitStream.PutBits(1, 17);
            // GN has only 5 bits, so gob must stay below 32.
            BitStream.PutBits(gob, 5);
            BitStream.PutBits((int)QuantSettings.picture_coding_type & 3, 2); /* GFID: the same for the same PTYPE */
            BitStream.PutBits(QuantSettings.PicQuant, 5);
        }

        /// <summary>
        /// Ends the picture on a byte boundary (PSTUF), where the next picture start code goes. In deblocking filter
        /// mode (Annex J) the reconstructed picture that becomes the reference is filtered as the decoder filters it.
        /// </summary>
        private void FinishPicture()
        {
            if (BitStream.BitOffset() != 0)
                BitStream.PutBits(0, 8 - BitStream.BitOffset());

            // This must run after the whole picture is coded, because it rewrites the
            // reconstruction that later pictures predict from.
            if (QuantSettings.DeblockFilter != 0 && bFrameInterval != 1)
            {
                Picture picture = blockBuffers[currentRefIndex];
                int strength = DeblockStrength[QuantSettings.PicQuant];
                DeblockPlane(picture.PlaneY, bitsWritten, lumaStride, 4, strength);
                DeblockPlane(picture.PlaneCb, chromaOrigin, chromaStride, 3, strength);
                DeblockPlane(picture.PlaneCr, chromaOrigin, chromaStride, 3, strength);
            }
        }

        /// <summary>
        /// Filters the 8x8 block edges of one plane (macroblocks of 1 &lt;&lt; mbShift samples), first across the
        /// horizontal edges, then across the vertical ones, where a coded macroblock lies on either side.
        /// </summary>
        private void DeblockPlane(byte[] plane, int origin, int stride, int mbShift, int strength)
        {
            // mbShift is 4 for luma and 3 for chroma. The loops cover whole macroblocks, up to 15
            // samples past a picture size that is not a multiple of 16.
            int width = blockCount << mbShift;
            int rows = mbHeight << mbShift;
            // Edges start at 8, so the picture's outer edges are never filtered. Swapping the two
            // passes would change the result, because the second pass reads samples the first one
            // changed.
            for (int y = 8; y < rows; y += 8)
                for (int x = 0; x < width; x += 8)
                    if (IsCodedAt(x, y, mbShift) || IsCodedAt(x, y - 1, mbShift))
                        FilterEdge(plane, origin + y * stride + x, stride, 1, strength);
            for (int y = 0; y < rows; y += 8)
                for (int x = 8; x < width; x += 8)
                    if (IsCodedAt(x, y, mbShift) || IsCodedAt(x - 1, y, mbShift))
                        FilterEdge(plane, origin + y * stride + x, 1, stride, strength);
        }

        private bool IsCodedAt(int x, int y, int mbShift)
        {
            return QuantSettings.picture_coding_type == Model.PictureType.IPicture
                || macroblocks[(y >> mbShift) * blockCount + (x >> mbShift)].not_coded == 0;
        }

        /// <summary>
        /// Transforms the six blocks of the macroblock at these offsets of the current picture into coefficients.
        /// </summary>
        private void LoadIntraBlocks(int lumaOffset, int cbOffset, int crOffset, short[] coefficients)
        {
            // Each block takes 64 coefficients: luma blocks 0 to 3 in raster order at 0 to 192, Cb
            // at 256 and Cr at 320. The neighbour tables in InitializeEncoder rely on this order.
            LoadBlock(lumaBlocks[0], lumaOffset, lumaStride, coefficients, 0);
            LoadBlock(lumaBlocks[1], lumaOffset + 8, lumaStride, coefficients, 64);
            LoadBlock(lumaBlocks[2], lumaOffset + 8 * lumaStride, lumaStride, coefficients, 128);
            LoadBlock(lumaBlocks[3], lumaOffset + 8 * lumaStride + 8, lumaStride, coefficients, 192);
            LoadBlock(lumaBlocks[4], cbOffset, chromaStride, coefficients, 256);
            LoadBlock(lumaBlocks[5], crOffset, chromaStride, coefficients, 320);
        }

        /// <summary>
        /// Chooses the advanced INTRA prediction of a macroblock (Annex I): DC only (ScanTableA), from the block
        /// above (LevelOne) or from the block to the left (LevelTwo), whichever leaves the least of the first row and
        /// column of coefficients to code.
        /// </summary>
        private void SelectIntraPrediction(Macroblock macroblock, short[] coefficients, ref int predictionMode)
        {
            int[] cost = new int[3];
            for (int block = 0; block < 6; block++)
            {
                MacroblockPredictionState state = macroblock.block[block];
                short[] left = null;
                short[] above = null;
                // Only neighbours flagged validPredIntra are used. A missing neighbour predicts a
                // DC of 1024 and AC values of 0.
                if (state.predAmc >= 0 && macroblocks[state.predAmc].block[state.predAb].validPredIntra != 0)
                    left = macroblocks[state.predAmc].block[state.predAb].dct_acA;
                if (state.predCmc >= 0 && macroblocks[state.predCmc].block[state.predCb].validPredIntra != 0)
                    above = macroblocks[state.predCmc].block[state.predCb].dct_acC;

                int start = block * 64;
                // The DC-only mode averages both DCs, rounding up: 1000 and 1003 give 1002.
                int dc = left != null ? (above != null ? (left[0] + above[0] + 1) >> 1 : left[0]) : (above != null ? above[0] : 1024);
                cost[0] += Absolute(coefficients[start] - dc);
                cost[1] += Absolute(coefficients[start] - (above != null ? above[0] : 1024));
                cost[2] += Absolute(coefficients[start] - (left != null ? left[0] : 1024));
                for (int i = 1; i < 8; i++)
                {
                    // row runs along the block's first row, which is predicted from the block
                    // above. column runs down the first column, which is predicted from the left.
                    int row = coefficients[start + i];
                    int column = coefficients[start + i * 8];
                    cost[0] += Absolute(row) + Absolute(column);
                    cost[1] += Absolute(row - (above != null ? above[i] : 0)) + Absolute(column);
                    cost[2] += Absolute(row) + Absolute(column - (left != null ? left[i] : 0));
                }
            }

            // cost is indexed by the mode constants, so ScanTableA, LevelOne and LevelTwo must be
            // 0, 1 and 2. The comparisons are strict, so a tie keeps the earlier mode.
            predictionMode = ScanTableA;
            if (cost[LevelOne] < cost[predictionMode])
                predictionMode = LevelOne;
            if (cost[LevelTwo] < cost[predictionMode])
                predictionMode = LevelTwo;
        }
    }
}
