/*
 * Encodes one inter-coded picture in two passes over the same GOB and macroblock grid. The first
 * pass compares each macroblock with the reference planes and either marks it skipped or picks
 * Inter, Inter4V or Intra from a motion search and an intra cost, storing type, vectors and
 * lumaErr in the macroblocks array. The second pass records bit positions for rateController and
 * writes GOB headers when rateAccumulator is nonzero. It then writes each macroblock's COD,
 * header, vector differences and coefficients, rebuilding the macroblock in place in the
 * lumaBlocks planes. If the intra count frameLimit exceeds maxMbIndex during mode decision, the
 * method returns at once, so neither the second pass nor FinishPicture runs.
 */
#pragma warning disable 109

namespace App.Compression.Motion
{
    #region Using directives

    using H263Codec;
    using MediaCodec.MotionCore;

    #endregion

    /// <summary>
    /// Encodes an H.263 INTER frame.
    /// </summary>
    /// <remarks>
    /// The following actions are performed:
    /// <ul>
    /// <li>Decide for each MB whether it is skipped or coded as INTER, INTER4V or INTRA</li>
    /// <li>For each GOB, write the GOB header where needed and encode each MB
    /// <ul>
    /// <li>Encode MB header - for INTER these are:
    /// <ul>
    /// <li>COD</li>
    /// <li>MCBPC</li>
    /// <li>CBPY</li>
    /// <li>MVD (if present)</li>
    /// </ul>
    /// </li>
    /// <li>Encode the block coefficients and reconstruct the MB</li>
    /// </ul>
    /// </li>
    /// </ul>
    /// </remarks>
    internal sealed partial class H263Encoder : MotionCompensator
    {
        #region Methods

        /// <summary>
        /// Encodes the current picture as an INTER picture.
        /// </summary>
        private void EncodeInterPicture()
        {
            // Coefficients are read per block at a stride of 64, so block b's DC value sits at
            // index b*64.
            short[] coefficients = new short[640];
            // Prediction layout is a 16x16 luma block at 0 with stride 16, then Cb at 256 and Cr
            // at 320, each 8x8 with stride 8, for 384 bytes in all.
            byte[] prediction = new byte[384];
            // Plane offsets of the six blocks, filled only when advanced intra coding is on.
            int[] blockOffsets = new int[6];
            // Per-block levels filled by the inter and intra coders and then handed to the
            // dequantizing, reconstructing and block-writing calls.
            int[] blockLevels = new int[6];
            // PredictMacroblock writes one error per block here: four luma blocks first, then Cb
            // and Cr.
            int[] blockErrors = new int[6];
            // Blocks 0, 1, 4 and 5 are the blocks whose intra predictors are invalidated on a row
            // that follows a GOB header.
            int[] edgeBlocks = { 0, 1, 4, 5 };
            int xMin = 0, xMax = 0, yMin = 0, yMax = 0;
            // Passed by ref to EstimateMotion and compared against the refined one-vector cost; it
            // is set once here, not reset for each macroblock.
            int fourVectorCost = InitialCost;
            // Chosen per intra macroblock by SelectIntraPrediction or set to ScanTableA, then
            // handed to the intra coders and WriteQuantDelta.
            int scanTable = 0;
            // Both search ranges stay 0 unless UMV equals 2.
            int horizontalRange = 0;
            int verticalRange = 0;
            MotionVector[] vectors = new MotionVector[4];
            MotionVector chromaVector = new MotionVector();
            // In mode decision entry 0 keeps a copy of the predictor; in the encoding pass the
            // entries hold predictors and then the transmitted differences.
            MotionVector[] vectorDiffs = new MotionVector[4];
            int gobFirstRow = 0;
            // Rounding mode passed to every PredictBlock8ByVector and PredictBlock16ByVector call.
            int rounding = QuantSettings.pic_rounding_type;
            Model.BlockBounds lumaBounds = new Model.BlockBounds();
            Model.BlockBounds chromaBounds = new Model.BlockBounds();
            MotionVector predictedVector = new MotionVector();
            // Macroblock rows per GOB; a row's picture index is gob * rows + rowInGob in both
            // passes.
            int rows = QuantSettings.num_MBrows_in_gob;

            // The entries are written field by field below, so they are populated before any use.
            this.AllocateVectors(vectorDiffs, 4);
            // Bitwise OR, so it is nonzero when either AdvPred or DeblockFilter is on; that
            // enables the four-vector search and the storing and testing of four vectors per
            // macroblock.
            cbpFlags = QuantSettings.AdvPred | QuantSettings.DeblockFilter;
            // Example: PicQuant 3 gives chromaCost 32, blockRange 8 and sadCost 16; PicQuant 6
            // gives 4 << 6 = 256 as well, so the cap takes over smoothly from 6 upward.
            chromaCost = QuantSettings.PicQuant >= 6 ? 256 : 4 << QuantSettings.PicQuant;
            blockRange = chromaCost >> 2;
            sadCost = chromaCost >> 1;

            /* Setup the image rectangles whose borders are extended */
            lumaBounds.x = -16;
            // The rectangles add a 16-sample luma and 8-sample chroma margin on every side; with
            // blockCount 11 and mbHeight 9 luma runs from (-16,-16) at 208x176 and chroma from
            // (-8,-8) at 104x88.
            lumaBounds.y = -16;
            lumaBounds.width = blockCount * 16 + 32;
            lumaBounds.height = mbHeight * 16 + 32;
            chromaBounds.x = -8;
            chromaBounds.y = -8;
            chromaBounds.width = blockCount * 8 + 16;
            chromaBounds.height = mbHeight * 8 + 16;

            /* Unrestricted motion vectors: search range depends on the picture size */
            if (QuantSettings.UMV == 2)
            {
                // Example: a 176x144 picture gets 16 horizontally and 16 vertically, a 704x576
                // picture gets 32 and 32.
                if (QuantSettings.PicWidth <= 352)
                {
                    horizontalRange = 16;
                }
                else if (QuantSettings.PicWidth <= 704)
                {
                    horizontalRange = 32;
                }
                else if (QuantSettings.PicWidth <= 1408)
                {
                    horizontalRange = 64;
                }
                else
                {
                    horizontalRange = 128;
                }

                if (QuantSettings.PicHeight <= 288)
                {
                    verticalRange = 16;
                }
                else if (QuantSettings.PicHeight <= 576)
                {
                    verticalRange = 32;
                }
                else
                {
                    verticalRange = 64;
                }
            }

            int quant = QuantSettings.PicQuant;
            int mbIndex = 0;
            // All four luma slots share the Y plane of buffer currentRefIndex; these planes are
            // addressed with the cur offsets and receive the reconstruction.
            lumaBlocks[0] = lumaBlocks[1] = lumaBlocks[2] = lumaBlocks[3] = blockBuffers[this.currentRefIndex].PlaneY;
            lumaBlocks[4] = blockBuffers[this.currentRefIndex].PlaneCb;
            lumaBlocks[5] = blockBuffers[this.currentRefIndex].PlaneCr;
            // Planes of the buffer at index mbCols, addressed with the ref offsets as the
            // prediction source.
            chromaBlocks[0] = chromaBlocks[1] = chromaBlocks[2] = chromaBlocks[3] = blockBuffers[this.mbCols].PlaneY;
            chromaBlocks[4] = blockBuffers[this.mbCols].PlaneCb;
            chromaBlocks[5] = blockBuffers[this.mbCols].PlaneCr;

            /* Mode decision for every MB */
            for (int gob = 0; gob < QuantSettings.num_gobs_in_pic; gob++)
            {
                // gobFirstRow advances only when rateAccumulator is nonzero; otherwise it stays 0
                // for the whole picture.
                if (rateAccumulator != 0)
                {
                    gobFirstRow = gob * rows;
                }

                for (int rowInGob = 0; rowInGob < rows; rowInGob++)
                {
                    int mbRow = gob * rows + rowInGob;
                    // bitsWritten serves as the offset of the top-left luma sample, and each
                    // macroblock row spans 16 luma lines of lumaStride.
                    int curLuma = bitsWritten + mbRow * 16 * lumaStride;
                    int refLuma = curLuma;
                    // Cb and Cr are separate arrays with the same chromaStride, so one offset
                    // serves both planes; each row spans 8 chroma lines.
                    int curCb = chromaOrigin + mbRow * 8 * chromaStride;
                    int curCr = curCb;
                    int refCb = curCb;
                    int refCr = curCb;
                    // Vertical limits are set once per row here and reset per macroblock when a
                    // search follows.
                    ComputeMvLimits(ref yMin, ref yMax, mbRow, predictedVector, verticalRange);

                    for (int mbColumn = 0; mbColumn < blockCount; mbColumn++)
                    {
                        PredictMacroblock(chromaBlocks, refLuma, refCb, refCr, lumaBlocks, curLuma, curCb, curCr, blockErrors);
                        int lumaThreshold = quant * DefaultTwenty;
                        int chromaThreshold = quant * DefaultTwentyFive;
                        // The starting inter cost is the luma error sum from PredictMacroblock;
                        // SearchMotionVector may lower it through the ref argument.
                        int interCost = blockErrors[0] + blockErrors[1] + blockErrors[2] + blockErrors[3];

                        // A macroblock is skipped only if all six blocks fall below their
                        // thresholds; one block at or above its threshold sends it through the
                        // search.
                        if (blockErrors[0] < lumaThreshold && blockErrors[1] < lumaThreshold &&
                            blockErrors[2] < lumaThreshold && blockErrors[3] < lumaThreshold &&
                            blockErrors[4] < chromaThreshold && blockErrors[5] < chromaThreshold)
                        {
                            /* skipped MB */
                            macroblocks[mbIndex].type = Model.MacroBlockType.Inter;
                            macroblocks[mbIndex].not_coded = 1;
                            base.ClearVectors(macroblocks[mbIndex].mv);
                        }
                        else
                        {
                            macroblocks[mbIndex].not_coded = 0;
                            base.ClearVectors(macroblocks[mbIndex].mv);
                            // PredictBlockMotion leaves the predictor in predictedVector, and the
                            // horizontal and vertical search limits are then computed from it.
                            this.PredictBlockMotion(mbIndex, gobFirstRow, mbRow, mbColumn, cbpFlags, predictedVector);
                            ComputeMvLimits(ref xMin, ref xMax, ref yMin, ref yMax, mbRow, mbColumn, predictedVector, horizontalRange);
                            // The predictor is copied first because the search overwrites
                            // predictedVector and the chosen vector is read back from it below.
                            vectorDiffs[0].dx = predictedVector.dx;
                            vectorDiffs[0].dy = predictedVector.dy;
                            SearchMotionVector(lumaBlocks[0], curLuma, chromaBlocks[0], refLuma, lumaStride, xMin, xMax, yMin, yMax, ref interCost, predictedVector);
                            macroblocks[mbIndex].type = Model.MacroBlockType.Inter;

                            // With neither AdvPred nor DeblockFilter on, only the first vector
                            // slot is set.
                            if (cbpFlags == 0)
                            {
                                macroblocks[mbIndex].mv[0].dx = predictedVector.dx;
                                macroblocks[mbIndex].mv[0].dy = predictedVector.dy;
                            }
                            else
                            {
                                /* === Mode 4 === */
                                int refinedCost = interCost - MaxBitsPerFrame;
                                if (refinedCost > ZeroValue)
                                {
                                    this.PredictSubBlockVectors(macroblocks, mbIndex, gobFirstRow, mbRow, mbColumn, vectorDiffs);
                                    EstimateMotion(lumaBlocks[0], curLuma, chromaBlocks[0], refLuma, lumaStride, xMin, xMax, yMin, yMax, ref fourVectorCost, predictedVector, macroblocks[mbIndex].mv, mbColumn, mbRow, vectorDiffs);
                                }

                                // Inter4V wins when the reduced one-vector cost is at least the
                                // four-vector cost, which then replaces interCost; otherwise all
                                // four slots get the single vector so later code can read mv[1] to
                                // mv[3] uniformly.
                                if (refinedCost >= fourVectorCost)
                                {
                                    interCost = fourVectorCost;
                                    macroblocks[mbIndex].type = Model.MacroBlockType.Inter4V;
                                }
                                else
                                {
                                    this.FillVectors(macroblocks[mbIndex].mv, predictedVector.dx, predictedVector.dy);
                                }
                            }

                            /* inter/intra decision */
                            int intraBias = quant << 5;
                            // intraCost keeps InitialCost unless interCost exceeds the bias, so
                            // macroblocks with small inter error skip the deviation computation.
                            int intraCost = InitialCost;
                            if (interCost > intraBias)
                            {
                                this.ComputeMeanAbsoluteDeviation(lumaBlocks[0], curLuma, lumaStride, ref intraCost);
                            }

                            // An intra neighbour to the left, or above at mbIndex - blockCount,
                            // lowers intraCost by DefaultHundred; the column and row guards keep
                            // those indexes inside the array.
                            if (mbColumn > 0 && macroblocks[mbIndex - 1].type == Model.MacroBlockType.Intra)
                            {
                                intraCost -= DefaultHundred;
                            }

                            if (mbRow > 0 && macroblocks[mbIndex - blockCount].type == Model.MacroBlockType.Intra)
                            {
                                intraCost -= DefaultHundred;
                            }

                            // Intra must beat inter by more than the bias: with quant 8 and
                            // interCost 2000, intraCost must be below 1744.
                            if (intraCost < interCost - intraBias)
                            {
                                macroblocks[mbIndex].type = Model.MacroBlockType.Intra;
                                base.ClearVectors(macroblocks[mbIndex].mv);
                                // frameLimit counts intra decisions; once it exceeds maxMbIndex
                                // the method ends here without encoding anything.
                                frameLimit++;
                                if (frameLimit > maxMbIndex)
                                {
                                    return;
                                }
                            }
                            else
                            {
                                // lumaErr is stored only for inter macroblocks and is later passed
                                // to EncodeInterMacroblock.
                                macroblocks[mbIndex].lumaErr = interCost;
                            }
                        }

                        mbIndex++;
                        curLuma += 16;
                        curCb += 8;
                        curCr += 8;
                        refLuma += 16;
                        refCb += 8;
                        refCr += 8;
                    }
                }
            }

            /* Encoding of every MB */
            quant = QuantSettings.PicQuant;
            // GOB numbering is set to 1 before any GOB header is written in this pass.
            QuantSettings.GobNumber = 1;
            int mbPosIndex = 0;
            gobFirstRow = 0;
            mbIndex = 0;

            for (int gob = 0; gob < QuantSettings.num_gobs_in_pic; gob++)
            {
                // Bit position is 8 * ByteCount + BitOffset; e.g. 100 bytes plus 3 bits gives 803.
                rateController.GOBstartPos[gob] = (uint)(8 * BitStream.ByteCount() + BitStream.BitOffset());
                // The first GOB never gets a header, and gobFirstRow moves only when a header is
                // written.
                if (rateAccumulator != 0 && gob != 0)
                {
                    WriteGobHeader(gob);
                    gobFirstRow = gob * rows;
                }

                for (int rowInGob = 0; rowInGob < rows; rowInGob++)
                {
                    int mbRow = gob * rows + rowInGob;
                    // True only on the first row of a GOB that got a header, since gobFirstRow
                    // moves only then and row 0 is excluded.
                    bool gobHeaderRow = mbRow == gobFirstRow && mbRow != 0;
                    int curLuma = bitsWritten + mbRow * 16 * lumaStride;
                    int refLuma = bitsWritten + mbRow * 16 * lumaStride;
                    int curCb = chromaOrigin + mbRow * 8 * chromaStride;
                    int refCb = chromaOrigin + mbRow * 8 * chromaStride;
                    int curCr = chromaOrigin + mbRow * 8 * chromaStride;
                    int refCr = chromaOrigin + mbRow * 8 * chromaStride;

                    for (int mbColumn = 0; mbColumn < blockCount; mbColumn++)
                    {
                        // Bit position and quantizer are logged for each macroblock before any of
                        // its bits are written.
                        rateController.MBpos[mbPosIndex] = (uint)(8 * BitStream.ByteCount() + BitStream.BitOffset());
                        rateController.MBquant[mbPosIndex] = (byte)quant;

                        if (macroblocks[mbIndex].not_coded != 0)
                        {
                            this.SetBlockIntraFlags(macroblocks[mbIndex], 0);
                            // COD 1 marks the macroblock as not coded; nothing else is written for
                            // it.
                            BitStream.PutBits(1, 1); /* COD */

                            if (QuantSettings.AdvPred == 0)
                            {
                                if (SkipResidual != 0)
                                {
                                    // Errors are measured before the row copy below overwrites the
                                    // current samples with the reference samples.
                                    LumaBitCount += this.MacroblockSquaredError(chromaBlocks[0], refLuma, lumaStride, lumaBlocks[0], curLuma, lumaStride);
                                    CbBitCount += this.BlockSquaredError(chromaBlocks[4], refCb, chromaStride, lumaBlocks[4], curCb, chromaStride);
                                    CrBitCount += this.BlockSquaredError(chromaBlocks[5], refCr, chromaStride, lumaBlocks[5], curCr, chromaStride);
                                }

                                CopyRows16(chromaBlocks[0], refLuma, lumaStride, lumaBlocks[0], curLuma, lumaStride);
                            }
                            else if (SkipResidual != 0)
                            {
                                // The current luma is saved into prediction first, because
                                // PredictMacroblock writes into lumaBlocks[0] at curLuma, and the
                                // error is then taken against that saved copy.
                                CopyRows16(lumaBlocks[0], curLuma, lumaStride, prediction, 0, 16);
                                PredictMacroblock(macroblocks, mbIndex, macroblocks[mbIndex].mv, mbColumn, mbRow, lumaBounds, chromaBlocks[0], refLuma, lumaStride, lumaBlocks[0], curLuma, lumaStride);
                                LumaBitCount += this.MacroblockSquaredError(prediction, 0, 16, lumaBlocks[0], curLuma, lumaStride);
                                CbBitCount += this.BlockSquaredError(chromaBlocks[4], refCb, chromaStride, lumaBlocks[4], curCb, chromaStride);
                                CrBitCount += this.BlockSquaredError(chromaBlocks[5], refCr, chromaStride, lumaBlocks[5], curCr, chromaStride);
                            }
                            else
                            {
                                PredictMacroblock(macroblocks, mbIndex, macroblocks[mbIndex].mv, mbColumn, mbRow, lumaBounds, chromaBlocks[0], refLuma, lumaStride, lumaBlocks[0], curLuma, lumaStride);
                            }

                            // Chroma of a skipped macroblock is copied from the reference last,
                            // after any chroma errors above were measured.
                            this.CopyRows8(chromaBlocks[4], refCb, chromaStride, lumaBlocks[4], curCb, chromaStride);
                            this.CopyRows8(chromaBlocks[5], refCr, chromaStride, lumaBlocks[5], curCr, chromaStride);
                        }
                        else
                        {
                            bool codeIntra = macroblocks[mbIndex].type == Model.MacroBlockType.Intra;
                            bool convertToIntra = false;
                            int cbp;

                            if (!codeIntra)
                            {
                                this.SetBlockIntraFlags(macroblocks[mbIndex], 0);
                                // Only the first vector is taken unless cbpFlags is nonzero.
                                vectors[0] = macroblocks[mbIndex].mv[0];
                                if (cbpFlags != 0)
                                {
                                    vectors[1] = macroblocks[mbIndex].mv[1];
                                    vectors[2] = macroblocks[mbIndex].mv[2];
                                    vectors[3] = macroblocks[mbIndex].mv[3];
                                }

                                /* luma prediction */
                                if (QuantSettings.AdvPred != 0)
                                {
                                    PredictMacroblock(macroblocks, mbIndex, vectors, mbColumn, mbRow, lumaBounds, chromaBlocks[0], refLuma, lumaStride, prediction, 0, 16);
                                }
                                else if (macroblocks[mbIndex].type == Model.MacroBlockType.Inter4V)
                                {
                                    // Quadrant offsets in the 16-stride buffer: 8 is right, 128 is
                                    // 8 rows down, 136 is both.
                                    this.PredictBlock8ByVector(chromaBlocks[0], refLuma, lumaStride, prediction, 0, 16, vectors[0], rounding);
                                    this.PredictBlock8ByVector(chromaBlocks[0], refLuma + 8, lumaStride, prediction, 8, 16, vectors[1], rounding);
                                    this.PredictBlock8ByVector(chromaBlocks[0], refLuma + 8 * lumaStride, lumaStride, prediction, 128, 16, vectors[2], rounding);
                                    this.PredictBlock8ByVector(chromaBlocks[0], refLuma + 8 * lumaStride + 8, lumaStride, prediction, 136, 16, vectors[3], rounding);
                                }
                                else
                                {
                                    this.PredictBlock16ByVector(chromaBlocks[0], refLuma, lumaStride, prediction, 0, 16, vectors[0], rounding);
                                }

                                /* chroma prediction */
                                if (macroblocks[mbIndex].type == Model.MacroBlockType.Inter4V)
                                {
                                    // For Inter4V one chroma vector is derived from the four luma
                                    // vectors and clamped against chromaBounds at the macroblock's
                                    // 8x8 chroma position.
                                    DeriveChromaVector(vectors, chromaVector);
                                    this.ClampVectorToBounds(chromaVector, chromaVector, chromaBounds, mbColumn * 8, mbRow * 8, 8);
                                }
                                else
                                {
                                    this.CopyRoundedVector(vectors[0], chromaVector);
                                }

                                // Both chroma planes use the same vector, filling the Cb and Cr
                                // areas of the prediction buffer.
                                this.PredictBlock8ByVector(chromaBlocks[4], refCb, chromaStride, prediction, 256, 8, chromaVector, rounding);
                                this.PredictBlock8ByVector(chromaBlocks[5], refCr, chromaStride, prediction, 320, 8, chromaVector, rounding);
                                // The returned cbp splits into the low two bits for MCBPC and the
                                // remaining bits for CBPY below.
                                cbp = this.EncodeInterMacroblock(lumaBlocks[0], curLuma, lumaBlocks[4], curCb, lumaBlocks[5], curCr, coefficients, blockLevels, quant, prediction, macroblocks[mbIndex].lumaErr);

                                // With cbpFlags zero only the first vector is tested for being
                                // zero.
                                bool zeroVectors = vectors[0].dx == 0 && vectors[0].dy == 0 &&
                                    (cbpFlags == 0 ||
                                     (vectors[1].dx == 0 && vectors[1].dy == 0 &&
                                      vectors[2].dx == 0 && vectors[2].dy == 0 &&
                                      vectors[3].dx == 0 && vectors[3].dy == 0));

                                bool dcOutOfRange = false;
                                // The DC range check is made only when the macroblock would
                                // actually be coded.
                                if (cbp != 0 || !zeroVectors)
                                {
                                    for (int block = 0; block < 6; block++)
                                    {
                                        int dc = coefficients[block * 64];
                                        if (dc < -127 || dc > 127)
                                        {
                                            dcOutOfRange = true;
                                        }
                                    }
                                }

                                // A macroblock with no coded blocks and zero vectors is demoted to
                                // skipped and gets COD 1 instead of a header.
                                if (cbp == 0 && zeroVectors)
                                {
                                    /* nothing to code */
                                    macroblocks[mbIndex].not_coded = 1;
                                    BitStream.PutBits(1, 1);
                                    this.ReconstructResidual(lumaBlocks[0], curLuma, lumaBlocks[4], curCb, lumaBlocks[5], curCr, prediction, 0);
                                }
                                else if (dcOutOfRange)
                                {
                                    // A DC value beyond -127..127 sends the macroblock to the
                                    // intra path below instead.
                                    codeIntra = true;
                                    convertToIntra = true;
                                }
                                else
                                {
                                    /* INTER / INTER4V */
                                    this.PredictBlockMotion(mbIndex, gobFirstRow, mbRow, mbColumn, cbpFlags, vectorDiffs[0]);
                                    vectorDiffs[0].dx = (short)(vectors[0].dx - vectorDiffs[0].dx);
                                    vectorDiffs[0].dy = (short)(vectors[0].dy - vectorDiffs[0].dy);
                                    if (macroblocks[mbIndex].type == Model.MacroBlockType.Inter4V)
                                    {
                                        // PredictMedianVectors fills predictors for vectors 1 to
                                        // 3, which are then subtracted the same way.
                                        this.PredictMedianVectors(mbIndex, gobFirstRow, mbRow, mbColumn, vectorDiffs, vectors);
                                        for (int i = 1; i < 4; i++)
                                        {
                                            vectorDiffs[i].dx = (short)(vectors[i].dx - vectorDiffs[i].dx);
                                            vectorDiffs[i].dy = (short)(vectors[i].dy - vectorDiffs[i].dy);
                                        }
                                    }

                                    // AdvanceStep is applied to every transmitted difference
                                    // unless UMV equals 2.
                                    if (QuantSettings.UMV < 2)
                                    {
                                        AdvanceStep(vectorDiffs[0], 0);
                                        if (macroblocks[mbIndex].type == Model.MacroBlockType.Inter4V)
                                        {
                                            AdvanceStep(vectorDiffs[1], 0);
                                            AdvanceStep(vectorDiffs[2], 0);
                                            AdvanceStep(vectorDiffs[3], 0);
                                        }
                                    }

                                    // Header order is COD, MCBPC, CBPY, then the vector
                                    // differences, followed by the block data.
                                    BitStream.PutBits(0, 1); /* COD */
                                    this.WriteMcbpc(macroblocks[mbIndex].type, cbp & 3);
                                    this.WriteInvertedCbpy(macroblocks[mbIndex].type, cbp >> 2);
                                    this.EncodeMotionVectors(vectorDiffs, macroblocks[mbIndex].type);
                                    this.DequantizeBlocks(coefficients, cbp, blockLevels);
                                    if (cbp != 0)
                                    {
                                        this.EncodeBlocks(lumaBlocks[0], curLuma, lumaBlocks[4], curCb, lumaBlocks[5], curCr, prediction, coefficients, quant, cbp, blockLevels);
                                    }
                                    else
                                    {
                                        this.ReconstructResidual(lumaBlocks[0], curLuma, lumaBlocks[4], curCb, lumaBlocks[5], curCr, prediction, 0);
                                    }
                                }
                            }

                            // Reached both for macroblocks chosen as intra in mode decision and
                            // for inter macroblocks converted above.
                            if (codeIntra)
                            {
                                /* INTRA */
                                this.SetBlockIntraFlags(macroblocks[mbIndex], 1);
                                // Converted macroblocks get their type and vectors updated so
                                // later reads of this entry see Intra with zero vectors.
                                if (convertToIntra)
                                {
                                    macroblocks[mbIndex].type = Model.MacroBlockType.Intra;
                                    base.ClearVectors(macroblocks[mbIndex].mv);
                                }

                                BitStream.PutBits(0, 1); /* COD */
                                LoadIntraBlocks(curLuma, curCb, curCr, coefficients);
                                if (QuantSettings.AdvIntra != 0)
                                {
                                    // Blocks 0 to 3 are the four luma quadrants, using the same
                                    // right, down and diagonal steps as the inter prediction.
                                    blockOffsets[0] = curLuma;
                                    blockOffsets[1] = curLuma + 8;
                                    blockOffsets[2] = curLuma + 8 * lumaStride;
                                    blockOffsets[3] = curLuma + 8 * lumaStride + 8;
                                    blockOffsets[4] = curCb;
                                    blockOffsets[5] = curCr;
                                    // On a row after a GOB header, blocks 0, 1, 4 and 5 have their
                                    // referenced predictor block marked invalid, found through
                                    // predCmc and predCb, so no intra prediction reaches across
                                    // the header.
                                    if (gobHeaderRow)
                                    {
                                        /* no intra prediction across the GOB header */
                                        foreach (int block in edgeBlocks)
                                        {
                                            int predMb = macroblocks[mbIndex].block[block].predCmc;
                                            int predBlock = macroblocks[mbIndex].block[block].predCb;
                                            macroblocks[predMb].block[predBlock].validPredIntra = 0;
                                        }
                                    }

                                    this.SelectIntraPrediction(macroblocks[mbIndex], coefficients, ref scanTable);
                                    cbp = EncodeIntraMacroblock(blockOffsets, macroblocks[mbIndex], coefficients, blockLevels, quant, scanTable);
                                }
                                else
                                {
                                    // Without advanced intra the scan table is fixed to ScanTableA
                                    // and cbp comes from ComputeResidualCost.
                                    scanTable = ScanTableA;
                                    cbp = this.ComputeResidualCost(coefficients, blockLevels, quant);
                                }

                                this.WriteMcbpc(Model.MacroBlockType.Intra, cbp & 3);
                                if (QuantSettings.AdvIntra != 0)
                                {
                                    // WriteQuantDelta is called with the chosen scan table between
                                    // MCBPC and CBPY only when AdvIntra is on.
                                    WriteQuantDelta(scanTable);
                                }

                                this.WriteInvertedCbpy(Model.MacroBlockType.Intra, cbp >> 2);
                                this.InverseQuantizeBlocks(coefficients, cbp, blockLevels, scanTable);
                                if (QuantSettings.AdvIntra == 0)
                                {
                                    // ReconstructMacroblock is called here only when AdvIntra is
                                    // off.
                                    ReconstructMacroblock(curLuma, curCb, curCr, coefficients, quant, cbp, blockLevels);
                                }
                            }
                        }

                        // Offsets advance by one macroblock: 16 luma samples and 8 chroma samples.
                        mbPosIndex++;
                        mbIndex++;
                        curLuma += 16;
                        curCb += 8;
                        curCr += 8;
                        refLuma += 16;
                        refCb += 8;
                        refCr += 8;
                    }
                }
            }

            // Reached only after every GOB has been written; the early return in mode decision
            // bypasses it.
            FinishPicture();
        }

        #endregion
    }
}
