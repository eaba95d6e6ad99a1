/*
 * Performs motion estimation and motion compensation for an H.263-style encoder. It pads the
 * reference planes and builds each 8x8 block's prediction from that block's vector plus its
 * neighbours' vectors. It also encodes one picture while tallying the bits used, and searches for
 * one vector per 16x16 macroblock and per 8x8 block. Vectors are stored as doubled integer
 * positions (shifted left by one) and halved with DivideByTwo before being used as pixel offsets.
 * Fields such as codedBlocks, codingMode and Direction choose between keeping those integer
 * results and refining them. Picture type, UMV and rounding come from the shared QuantSettings.
 */
namespace App.Compression.Motion {
    internal sealed partial class H263Encoder : H263Codec.MotionCompensator {
        /// <summary>
        /// Nothing is padded when frameIndex is zero or negative. Otherwise frameIndex is the luma
        /// border width, and the chroma border is half of it rounded up, so 15 or 16 both give 8.
        /// Each start offset, border*stride+border, skips the border rows and columns to reach the
        /// first picture sample.
        /// </summary>
        void PadPlanes(byte[] lumaPlane, byte[] cbPlane, byte[] crPlane) {
            int paddedWidth;
            int paddedHeight;
            int chromaWidth;
            int chromaHeight;
            int chromaBorder;
            if ((frameIndex > 0)) {
                chromaBorder = ((frameIndex + 1) >> 1);
                // The luma extent covers whole macroblocks (blockCount*16 by mbHeight*16), while
                // chroma uses lumaWidth>>1 by height>>1.
                paddedWidth = blockCount * 16;
                paddedHeight = mbHeight * 16;
                chromaWidth = lumaWidth >> 1;
                chromaHeight = height >> 1;
                this.PadBorders(lumaPlane, ((frameIndex * lumaStride) + frameIndex), paddedWidth, paddedHeight, frameIndex, lumaStride);
                this.PadBorders(cbPlane, ((chromaBorder * chromaStride) + chromaBorder), chromaWidth, chromaHeight, chromaBorder, chromaStride);
                this.PadBorders(crPlane, ((chromaBorder * chromaStride) + chromaBorder), chromaWidth, chromaHeight, chromaBorder, chromaStride);
            }
        }
        /// <summary>
        /// Predicts the four 8x8 blocks of one macroblock, numbered 0 1 over 2 3, each through its
        /// own EvaluateMacroBlock call with its own vector. Each neighbour vector goes through
        /// ClampVectorToBounds at that block's pixel position, and the result lands in the reused
        /// left/above/right/below locals. Because those locals are shared across blocks, each
        /// block's four steps must set every neighbour it passes.
        /// </summary>
        void PredictMacroblock(H263Codec2.Macroblock[] macroblocks, int mbIndex, MediaCodec.MotionCore.MotionVector[] vectors, int mbX, int mbY, Model.BlockBounds bounds, byte[] source, int sourceOffset, int sourceStride, byte[] target, int targetOffset, int targetStride) {
            MediaCodec.MotionCore.MotionVector left;
            MediaCodec.MotionCore.MotionVector above;
            MediaCodec.MotionCore.MotionVector right;
            MediaCodec.MotionCore.MotionVector below;
            MediaCodec.MotionCore.MotionVector[] leftVectors;
            MediaCodec.MotionCore.MotionVector[] aboveVectors;
            MediaCodec.MotionCore.MotionVector[] rightVectors;
            int leftBase;
            int aboveBase;
            int rightBase;
            int pixelX;
            int pixelY;
            int rounding;
            left = new MediaCodec.MotionCore.MotionVector();
            above = new MediaCodec.MotionCore.MotionVector();
            right = new MediaCodec.MotionCore.MotionVector();
            below = new MediaCodec.MotionCore.MotionVector();
            // The boolean check short-circuits, so macroblocks[mbIndex+1] is never read past the
            // row end. With no usable right neighbour, rightVectors points at this macroblock's
            // own vectors with base 1. Block 1 then reads vectors[1] and block 3 reads vectors[3],
            // its own vector. Otherwise the right neighbour's left column, indices 0 and 2, is
            // read.
            if (((mbX == (blockCount - 1)) 
                        || ((macroblocks[(mbIndex + 1)].type == Model.MacroBlockType.Intra) 
                        || (macroblocks[(mbIndex + 1)].type == Model.MacroBlockType.IntraQ)))) {
                rightVectors = vectors;
                rightBase = 1;
            }
            else {
                rightVectors = macroblocks[(mbIndex + 1)].mv;
                rightBase = 0;
            }
            // For an edge or intra left neighbour, base -1 makes indices 0 and 2 resolve to blocks
            // 0 and 2's own vectors. Otherwise the left neighbour's right column, indices 1 and 3,
            // is used.
            if (((mbX == 0) 
                        || ((macroblocks[(mbIndex - 1)].type == Model.MacroBlockType.Intra) 
                        || (macroblocks[(mbIndex - 1)].type == Model.MacroBlockType.IntraQ)))) {
                leftVectors = vectors;
                leftBase = -1;
            }
            else {
                leftVectors = macroblocks[(mbIndex - 1)].mv;
                leftBase = 0;
            }
            // mbIndex - blockCount is the macroblock one row up, and mbY == 0 is tested first so
            // no negative index is read. For an edge or intra neighbour, base -2 maps indices 0
            // and 1 back to this macroblock's blocks 0 and 1. Otherwise the bottom row of the
            // upper macroblock, indices 2 and 3, is used.
            if (((mbY == 0) 
                        || ((macroblocks[(mbIndex - blockCount)].type == Model.MacroBlockType.Intra) 
                        || (macroblocks[(mbIndex - blockCount)].type == Model.MacroBlockType.IntraQ)))) {
                aboveVectors = vectors;
                aboveBase = -2;
            }
            else {
                aboveVectors = macroblocks[(mbIndex - blockCount)].mv;
                aboveBase = 0;
            }
            pixelX = (mbX * 16);
            pixelY = (mbY * 16);
            rounding = QuantSettings.pic_rounding_type;
            // Block 0 (top-left): the right neighbour is block 1 and the one below is block 2,
            // both inside this macroblock.
            this.ClampVectorToBounds(leftVectors[(leftBase + 1)], left, bounds, pixelX, pixelY, 8);
            this.ClampVectorToBounds(aboveVectors[(aboveBase + 2)], above, bounds, pixelX, pixelY, 8);
            this.ClampVectorToBounds(vectors[1], right, bounds, pixelX, pixelY, 8);
            this.ClampVectorToBounds(vectors[2], below, bounds, pixelX, pixelY, 8);
            this.EvaluateMacroBlock(source, sourceOffset, sourceStride, target, targetOffset, targetStride, vectors[0], left, right, above, below, rounding);
            // Block 1 (top-right) sits 8 pixels to the right, with block 0 as its left neighbour.
            this.ClampVectorToBounds(vectors[0], left, bounds, (pixelX + 8), pixelY, 8);
            this.ClampVectorToBounds(aboveVectors[(aboveBase + 3)], above, bounds, (pixelX + 8), pixelY, 8);
            this.ClampVectorToBounds(rightVectors[rightBase], right, bounds, (pixelX + 8), pixelY, 8);
            this.ClampVectorToBounds(vectors[3], below, bounds, (pixelX + 8), pixelY, 8);
            this.EvaluateMacroBlock(source, (sourceOffset + 8), sourceStride, target, (targetOffset + 8), targetStride, vectors[1], left, right, above, below, rounding);
            // Block 2 (bottom-left) has no lower neighbour, so its own vectors[2] is passed
            // directly as the below argument instead of the below local.
            this.ClampVectorToBounds(leftVectors[(leftBase + 3)], left, bounds, pixelX, (pixelY + 8), 8);
            this.ClampVectorToBounds(vectors[0], above, bounds, pixelX, (pixelY + 8), 8);
            this.ClampVectorToBounds(vectors[3], right, bounds, pixelX, (pixelY + 8), 8);
            this.EvaluateMacroBlock(source, (sourceOffset + (sourceStride * 8)), sourceStride, target, (targetOffset + (targetStride * 8)), targetStride, vectors[2], left, right, above, vectors[2], rounding);
            // Block 3 (bottom-right) passes its own vectors[3] as the below argument, like block
            // 2.
            this.ClampVectorToBounds(vectors[2], left, bounds, (pixelX + 8), (pixelY + 8), 8);
            this.ClampVectorToBounds(vectors[1], above, bounds, (pixelX + 8), (pixelY + 8), 8);
            this.ClampVectorToBounds(rightVectors[(rightBase + 2)], right, bounds, (pixelX + 8), (pixelY + 8), 8);
            this.EvaluateMacroBlock(source, ((sourceOffset + 8) 
                        + (sourceStride * 8)), sourceStride, target, ((targetOffset + 8) 
                        + (targetStride * 8)), targetStride, vectors[3], left, right, above, vectors[3], rounding);
        }
        /// <summary>
        /// Each axis is split into three ranges: at most -32, above 32, and the values between. The
        /// first argument (mbX*16)+16 counts pixels from the frame's left edge through this
        /// macroblock. ((blockCount-mbX-1)*16)+15 is the pixel span to the right of it, less one.
        /// For example, mbX=2 and blockCount=11 give 48 and 143. For dx=4 the halved terms are
        /// (32-4)&gt;&gt;1=14 and (4+31)&gt;&gt;1=17.
        /// </summary>
        void EmitMotionCode(MediaCodec.MotionCore.MotionVector vector, int mbX, int mbY) {
            if ((vector.dx <= -32)) {
                base.Minimum(((mbX * 16) 
                            + 16), 31);
            }
            else {
                if ((vector.dx > 32)) {
                    base.Minimum(((((blockCount - mbX) 
                                - 1) * 16) 
                                + 15), 31);
                }
                else {
                    base.Minimum(((mbX * 16) 
                                + 16), ((32 - vector.dx) >> 1));
                    base.Minimum(((((blockCount - mbX) 
                                - 1) * 16) 
                                + 15), ((vector.dx + 31) >> 1));
                }
            }
            // Vertical handling mirrors the horizontal one, using mbHeight. It returns early in
            // the two outer ranges.
            if ((vector.dy <= -32)) {
                base.Minimum(((mbY * 16) 
                            + 16), 31);
                return;
            }
            if ((vector.dy > 32)) {
                base.Minimum(((((mbHeight - mbY) 
                            - 1) * 16) 
                            + 15), 31);
                return;
            }
            base.Minimum(((mbY * 16) 
                        + 16), ((32 - vector.dy) >> 1));
            base.Minimum(((((mbHeight - mbY) 
                        - 1) * 16) 
                        + 15), ((vector.dy + 31) >> 1));
        }
        /// <summary>
        /// Returns H263_STS_SKIPPED_FRAME when headerFlag is set and H263_STS_NOERR otherwise.
        /// </summary>
        Model.DecodeStatus EncodePictureOfType(Model.PictureType pictureType, int pictureIndex) {
            Model.DecodeStatus status;
            status = Model.DecodeStatus.H263_STS_NOERR;
            rateLoopActive = 0;
            LumaBitCount = (CbBitCount = (CrBitCount = 0));
            frameLimit = 0;
            QuantSettings.picture_coding_type = pictureType;
            this.macroblockCounter = (this.macroblockCounter - 1);
            if ((headerFlag == 0)) {
                if ((QuantSettings.picture_coding_type == Model.PictureType.IPicture)) {
                    QuantSettings.PicQuant = dctCoefCount;
                    PreparePicture();
                    EncodeIntraPicture();
                    this.macroblockCounter = bFrameInterval;
                }
                else {
                    if ((QuantSettings.picture_coding_type == Model.PictureType.PPicture)) {
                        QuantSettings.PicQuant = alternateQuant;
                        PreparePicture();
                        EncodeInterPicture();
                    }
                }
            }
            else {
                rateLoopActive = 1;
                status = Model.DecodeStatus.H263_STS_SKIPPED_FRAME;
            }
            // frameLimit was zeroed above, so only the encode routines can make this true. In that
            // case the method returns before bits are counted or rate control runs.
            if ((frameLimit > maxMbIndex)) {
                return Model.DecodeStatus.H263_STS_NOERR;
            }
            // The byte count is turned into bits; for example, 1200 bytes gives 9600 bits.
            frameSize = (BitStream.GetByteCount() << 3);
            bitsTotal = (bitsTotal + frameSize);
            // Rate control updates only when resyncFlag is nonzero.
            if ((resyncFlag != 0)) {
                UpdateRateControl();
            }
            return status;
        }
        /// <summary>
        /// A count of zero or less writes nothing. A count past the array length throws
        /// IndexOutOfRangeException.
        /// </summary>
        void FillArray(int[] values, int value, int count) {
            int index;
            for (index = 0
            ; (index < count); index = (index + 1)) {
                values[index] = value;
            }
        }
        /// <summary>
        /// Searches a (2*MinOne+1)-square window of integer positions for each 8x8 block, then
        /// either keeps those positions or refines them. The four block costs are summed into cost.
        /// Blocks must be handled in order 0 to 3, because later predictors use earlier results.
        /// </summary>
        void EstimateMotion(byte[] current, int currentOffset, byte[] reference, int referenceOffset, int stride, int searchMinX, int searchMaxX, int searchMinY, int searchMaxY, ref int cost, MediaCodec.MotionCore.MotionVector vector, MediaCodec.MotionCore.MotionVector[] blockVectors, int mbX, int mbY, MediaCodec.MotionCore.MotionVector[] neighborVectors) {
            int[] bestX;
            int[] bestCost;
            int[] bestY;
            int[] blockOffset;
            int[] centerX;
            int[] centerY;
            int windowSize;
            int[] costTable;
            MediaCodec.MotionCore.MotionVector predictor;
            int candidateY;
            int candidateX;
            int tableIndex;
            int costIndex;
            int block;
            int row;
            int column;
            int minX;
            int maxX;
            int minY;
            int maxY;
            bestX = new int[4];
            bestCost = new int[4];
            bestY = new int[4];
            blockOffset = new int[4];
            centerX = new int[4];
            centerY = new int[4];
            // With MinOne=1, windowSize is 9 and costTable has 36 slots, one 9-slot slice per
            // block.
            windowSize = (((MinOne * 2) + 1) * ((MinOne * 2) + 1));
            costTable = new int[(4 * windowSize)];
            predictor = new MediaCodec.MotionCore.MotionVector();
            centerX[0] = this.DivideByTwo(vector.dx);
            centerY[0] = this.DivideByTwo(vector.dy);
            minX = searchMinX;
            maxX = searchMaxX;
            minY = searchMinY;
            maxY = searchMaxY;
            bestCost[0] = 
                (bestCost[1] = 
                    (bestCost[2] = 
                        (bestCost[3] = InitialCost)));
            // These are the top-left corners of the four 8x8 blocks inside the 16x16 macroblock.
            blockOffset[0] = 0;
            blockOffset[1] = 8;
            blockOffset[2] = (stride * 8);
            blockOffset[3] = ((stride * 8) + 8);
            // With Direction set, every slot starts at -1, so any slot the scan skips stays -1.
            // Otherwise slots hold the zeros from allocation.
            if ((Direction != 0)) {
                this.FillArray(costTable, -1, ((4 * ((MinOne * 2) + 1)) 
                                * ((MinOne * 2) + 1)));
            }
            for (block = 0; (block < 4); block = (block + 1)) {
                tableIndex = 0;
                // Block 0 is centred on the incoming vector. Each later block is centred on the
                // median of earlier block results (doubled back to vector units) and outside
                // neighbour vectors. Block 1 uses block 0 with neighbours 1 and 2; block 2 uses
                // blocks 0 and 1 with neighbour 3; block 3 uses blocks 0, 1 and 2.
                if ((block != 0)) {
                    if ((block == 1)) {
                        predictor.dx = base.MedianShort(((short)((bestX[0] << 1))), neighborVectors[1].dx, neighborVectors[2].dx);
                        predictor.dy = base.MedianShort(((short)((bestY[0] << 1))), neighborVectors[1].dy, neighborVectors[2].dy);
                    }
                    else {
                        if ((block == 2)) {
                            predictor.dx = base.MedianShort(((short)((bestX[0] << 1))), ((short)((bestX[1] << 1))), neighborVectors[3].dx);
                            predictor.dy = base.MedianShort(((short)((bestY[0] << 1))), ((short)((bestY[1] << 1))), neighborVectors[3].dy);
                        }
                        else {
                            predictor.dx = base.MedianShort(((short)((bestX[0] << 1))), ((short)((bestX[1] << 1))), ((short)((bestX[2] << 1))));
                            predictor.dy = base.MedianShort(((short)((bestY[0] << 1))), ((short)((bestY[1] << 1))), ((short)((bestY[2] << 1))));
                        }
                    }
                    centerX[block] = this.DivideByTwo(predictor.dx);
                    centerY[block] = this.DivideByTwo(predictor.dy);
                    // ComputeMvLimits rewrites the limits by reference. Under UMV they are
                    // recomputed for each of blocks 1 to 3; without UMV the caller's search bounds
                    // apply.
                    if ((QuantSettings.UMV == 1)) {
                        this.ComputeMvLimits(ref minX, ref maxX, ref minY, ref maxY, mbY, mbX, predictor, 0);
                    }
                }
                // tableIndex walks the window row by row. Skipping a row adds a full row width,
                // and skipping a column still adds one, so each slot stays tied to its (row,
                // column). With MinOne=1, block 2 at row 0, column +1 gives costIndex 18+3+2=23.
                for (row = -MinOne; (row <= MinOne); row = (row + 1)) {
                    candidateY = (centerY[block] + row);
                    if (((candidateY < minY) 
                                || (candidateY > maxY))) {
                        tableIndex = (tableIndex + ((MinOne * 2) + 1));
                        continue;
                    }
                    for (column = -MinOne; (column <= MinOne); column = (column + 1)) {
                        costIndex = ((block * windowSize) + tableIndex);
                        candidateX = (centerX[block] + column);
                        if (((candidateX >= minX) 
                                    && (candidateX <= maxX))) {
                            this.SubBlockCost8(current, (currentOffset + blockOffset[block]), stride, reference, (((referenceOffset + blockOffset[block]) 
                                            + (candidateY * stride)) 
                                            + candidateX), stride, ref costTable[costIndex], SadLimit);
                            // The strict comparison keeps the earliest candidate when costs tie.
                            // If no candidate beats InitialCost, the best position stays 0,0 from
                            // allocation.
                            if ((bestCost[block] > costTable[costIndex])) {
                                bestCost[block] = costTable[costIndex];
                                bestX[block] = candidateX;
                                bestY[block] = candidateY;
                            }
                        }
                        tableIndex = (tableIndex + 1);
                    }
                }
            }
            // With codedBlocks equal to 1, the integer results are stored doubled and no
            // refinement runs.
            if ((codedBlocks == 1)) {
                for (block = 0; (block < 4); block = (block + 1)) {
                    blockVectors[block].dx = ((short)((bestX[block] << 1)));
                    blockVectors[block].dy = ((short)((bestY[block] << 1)));
                }
            }
            else {
                // The limits are reset because the first pass may have changed them through
                // ComputeMvLimits.
                minX = searchMinX;
                maxX = searchMaxX;
                minY = searchMinY;
                maxY = searchMaxY;
                if (((codingMode == 1) 
                            && (Direction != 0))) {
                    // FindPath receives this block's costTable slice (block*windowSize) and its
                    // centre, so scores from the first pass are visible to it.
                    for (block = 0; (block < 4); block = (block + 1)) {
                        if (((QuantSettings.UMV == 1) 
                                    && (block != 0))) {
                            if ((block == 1)) {
                                predictor.dx = base.MedianShort(blockVectors[0].dx, neighborVectors[1].dx, neighborVectors[2].dx);
                                predictor.dy = base.MedianShort(blockVectors[0].dy, neighborVectors[1].dy, neighborVectors[2].dy);
                            }
                            else {
                                if ((block == 2)) {
                                    predictor.dx = base.MedianShort(blockVectors[0].dx, blockVectors[1].dx, neighborVectors[3].dx);
                                    predictor.dy = base.MedianShort(blockVectors[0].dy, blockVectors[1].dy, neighborVectors[3].dy);
                                }
                                else {
                                    predictor.dx = base.MedianShort(blockVectors[0].dx, blockVectors[1].dx, blockVectors[2].dx);
                                    predictor.dy = base.MedianShort(blockVectors[0].dy, blockVectors[1].dy, blockVectors[2].dy);
                                }
                            }
                            this.ComputeMvLimits(ref minX, ref maxX, ref minY, ref maxY, mbY, mbX, predictor, 0);
                        }
                        this.FindPath(current, (currentOffset + blockOffset[block]), reference, (referenceOffset + blockOffset[block]), stride, minX, maxX, minY, maxY, bestX[block], bestY[block], 
                                    ref bestCost[block], blockVectors[block], costTable, (block * windowSize), centerX[block], centerY[block]);
                    }
                }
                else {
                    for (block = 0; (block < 4); block = (block + 1)) {
                        if (((QuantSettings.UMV == 1) 
                                    && (block != 0))) {
                            if ((block == 1)) {
                                predictor.dx = base.MedianShort(blockVectors[0].dx, neighborVectors[1].dx, neighborVectors[2].dx);
                                predictor.dy = base.MedianShort(blockVectors[0].dy, neighborVectors[1].dy, neighborVectors[2].dy);
                            }
                            else {
                                if ((block == 2)) {
                                    predictor.dx = base.MedianShort(blockVectors[0].dx, blockVectors[1].dx, neighborVectors[3].dx);
                                    predictor.dy = base.MedianShort(blockVectors[0].dy, blockVectors[1].dy, neighborVectors[3].dy);
                                }
                                else {
                                    predictor.dx = base.MedianShort(blockVectors[0].dx, blockVectors[1].dx, blockVectors[2].dx);
                                    predictor.dy = base.MedianShort(blockVectors[0].dy, blockVectors[1].dy, blockVectors[2].dy);
                                }
                            }
                            this.ComputeMvLimits(ref minX, ref maxX, ref minY, ref maxY, mbY, mbX, predictor, 0);
                        }
                        this.FindBestMotionVector(current, (currentOffset + blockOffset[block]), reference, (referenceOffset + blockOffset[block]), stride, minX, maxX, minY, maxY, bestX[block], bestY[block], 
                                    ref bestCost[block], blockVectors[block], blockRange);
                    }
                }
            }
            // The result is the plain sum of the four block costs, whatever path produced them.
            cost = (((bestCost[0] + bestCost[1]) + bestCost[2]) + bestCost[3]);
        }
        /// <summary>
        /// Finds one vector for the whole 16x16 macroblock. The incoming cost is the starting cost
        /// to beat, and the incoming vector is a starting guess. Both are updated in place.
        /// </summary>
        void SearchMotionVector(byte[] current, int currentOffset, byte[] reference, int referenceOffset, int stride, int minX, int maxX, int minY, int maxY, ref int cost, MediaCodec.MotionCore.MotionVector vector) {
            int vectorX;
            int vectorY;
            int bufferSize;
            int startCost;
            startCost = 0;
            // If the starting cost is already at or below chromaCost, the vector is zeroed and no
            // search runs.
            if ((cost <= chromaCost)) {
                vector.Reset();
                return;
            }
            vectorX = this.DivideByTwo(vector.dx);
            vectorY = this.DivideByTwo(vector.dy);
            // A guess outside the search bounds is dropped, and the search starts at 0,0.
            if (((vectorX < minX) 
                        || ((vectorX > maxX) 
                        || ((vectorY < minY) 
                        || (vectorY > maxY))))) {
                vectorX = (vectorY = 0);
            }
            else {
                // A nonzero guess is adopted only if its cost, less NegativeHalfSearch, is below
                // the incoming cost. For example, incoming 1000, NegativeHalfSearch 100 and a
                // guess cost of 950 gives 850, so the guess is kept and cost becomes 950.
                if (((vectorX != 0) 
                            || (vectorY != 0))) {
                    this.SubBlockCost16(current, currentOffset, lumaStride, reference, (referenceOffset 
                                    + ((vectorY * lumaStride) 
                                    + vectorX)), lumaStride, ref startCost, SadLimit);
                    if (((startCost - NegativeHalfSearch) >= cost)) {
                        vectorX = (vectorY = 0);
                    }
                    else {
                        cost = startCost;
                    }
                }
            }
            // The window is narrowed to plus or minus runCount horizontally and levelCount
            // vertically around the start, intersected with the given bounds. A start of 3 with
            // runCount 8 and bounds -16..15 gives -5..11.
            minX = Maximum(minX, (vectorX - runCount));
            maxX = base.Minimum(maxX, (vectorX + runCount));
            minY = Maximum(minY, (vectorY - levelCount));
            maxY = base.Minimum(maxY, (vectorY + levelCount));
            // DefaultSearch is subtracted before the search, and startCost records that value. The
            // final check adds DefaultSearch back when the search left the cost unchanged.
            cost = (cost - DefaultSearch);
            startCost = cost;
            if ((codingMode == 0)) {
                this.ExpandFrontier(current, currentOffset, reference, referenceOffset, stride, minX, maxX, minY, maxY, ref vectorX, 
                            ref vectorY, ref cost, chromaCost);
            }
            else {
                // The buffer needs four ints per position in the window; for example, a 32 by 32
                // window needs 4096. It is replaced only when too small, and a new buffer starts
                // filled with -1.
                bufferSize = (((maxX - minX) + 1) 
                            * (((maxY - minY) + 1) * 4));
                if ((scratchBuffer.GetLength(0) < bufferSize)) {
                    scratchBuffer = new int[bufferSize];
                    base.FillInts(-1, scratchBuffer, 0, bufferSize);
                }
                this.ReconstructPath(current, currentOffset, reference, referenceOffset, stride, minX, maxX, minY, maxY, ref vectorX, 
                            ref vectorY, ref cost, scratchBuffer, chromaCost);
            }
            // With codedBlocks equal to 1, the integer result is stored doubled, as in
            // EstimateMotion.
            if ((codedBlocks == 1)) {
                vector.dx = ((short)((vectorX << 1)));
                vector.dy = ((short)((vectorY << 1)));
            }
            else {
                // This uses the same selection as EstimateMotion: TraceRegion, which reuses
                // scratchBuffer, for codingMode 1 with Direction set, and TraceEdges otherwise.
                if (((codingMode == 1) 
                            && (Direction != 0))) {
                    this.TraceRegion(current, currentOffset, reference, referenceOffset, stride, minX, maxX, minY, maxY, vectorX, vectorY, 
                                ref cost, vector, scratchBuffer);
                }
                else {
                    this.TraceEdges(current, currentOffset, reference, referenceOffset, stride, minX, maxX, minY, maxY, vectorX, vectorY, 
                                ref cost, vector, chromaCost);
                }
            }
            if ((cost == startCost)) {
                cost = (cost + DefaultSearch);
            }
        }
    }
}
