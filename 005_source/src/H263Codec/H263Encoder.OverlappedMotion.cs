/*
 * Derives four motion vectors per macroblock from neighbouring vectors, builds an overlapped
 * prediction for each 8x8 block by blending five shifted predictions, adds the coded residual, and
 * reads a type-and-pattern code from the bit stream. Every method reads shared state: either the
 * picture header in VideoSeq.VideoPicture (macroblocks per row, UMV mode flags, rounding type) or
 * the BitStream reader. PredictMotionVectors writes each macroblock's mv array. ReconstructBlocks
 * later reads the mv arrays of the left, above and right neighbours as well as the macroblock's
 * own, so those arrays must already hold vectors when it runs. BlendOverlappedBlock does the
 * per-block mixing that ReconstructBlocks drives.
 */
namespace H263Codec
{
    internal partial class H263Encoder : MotionCompensator
    {
        /// <summary>
        /// Fills the four vectors of macroblock index in the order 0 to 3, which are the top-left,
        /// top-right, bottom-left and bottom-right 8x8 blocks, as ReconstructBlocks places them.
        /// Each vector starts as the MedianShort of three candidates, taken from the left, above
        /// and above-right macroblocks or from vectors already finished in this one. The order
        /// therefore matters: vector 1 uses the final vector 0, and vectors 2 and 3 use 0 and 1.
        /// The method returns the first code that is not SuccessCode and leaves the later vectors
        /// unset.
        /// </summary>
        private int PredictMotionVectors(H263Codec2.Macroblock[] macroblocks, int index, int firstRow, int row, int column)
        {
            int result;
            MediaCodec.MotionCore.PictureHeader picture = VideoSeq.VideoPicture;
            int perRow = picture.MacroBlockPerRow;
            int deltaX = 0;
            int deltaY = 0;
            // Extended UMV in oppmodes takes priority and replaces range limiting with a
            // differential read from the stream; limitedRange holds only when neither UMV flag is
            // set.
            bool extendedUmv = picture.oppmodes.UMV > 0;
            bool limitedRange = !extendedUmv && picture.Modes.UMV == 0;
            MediaCodec.MotionCore.MotionVector[] current = macroblocks[index].mv;
            MediaCodec.MotionCore.MotionVector[] left;
            MediaCodec.MotionCore.MotionVector[] above;
            MediaCodec.MotionCore.MotionVector[] aboveRight;

            // Rows before firstRow are never used as neighbours, so first-row macroblocks look
            // only left, and the first macroblock of that row has no neighbour at all and starts
            // at zero.
            if (row == firstRow && column == 0)
            {
                current[0].dy = 0;
                current[0].dx = 0;
            }
            else if (column == 0)
            {
                // Column 0 has no left macroblock, so 0 takes its place in the median; above[2] is
                // the bottom-left vector of the macroblock above.
                aboveRight = macroblocks[index - perRow + 1].mv;
                above = macroblocks[index - perRow].mv;
                current[0].dx = MedianShort(0, above[2].dx, aboveRight[2].dx);
                current[0].dy = MedianShort(0, above[2].dy, aboveRight[2].dy);
            }
            else
            {
                left = macroblocks[index - 1].mv;

                if (row == firstRow)
                {
                    current[0].dx = left[1].dx;
                    current[0].dy = left[1].dy;
                }
                else
                {
                    above = macroblocks[index - perRow].mv;

                    // The last column has no above-right macroblock, so 0 replaces that candidate.
                    if (column != perRow - 1)
                    {
                        aboveRight = macroblocks[index - perRow + 1].mv;
                        current[0].dx = MedianShort(left[1].dx, above[2].dx, aboveRight[2].dx);
                        current[0].dy = MedianShort(left[1].dy, above[2].dy, aboveRight[2].dy);
                    }
                    else
                    {
                        current[0].dx = MedianShort(0, left[1].dx, above[2].dx);
                        current[0].dy = MedianShort(0, left[1].dy, above[2].dy);
                    }
                }
            }

            // With neither UMV mode the limit is -32 to 31, and with the basic UMV mode it is -63
            // to 63; with extended UMV the prediction is instead offset by the delta pair from
            // ReadMvdComponents, and no limit is applied here.
            if (limitedRange)
            {
                result = ClampMotionVector(current[0], -32, 31);
            }
            else if (!extendedUmv)
            {
                result = ClampMotionVector(current[0], -63, 63);
            }
            else
            {
                result = ReadMvdComponents(ref deltaX, ref deltaY);
                current[0].dx = (short)(current[0].dx + deltaX);
                current[0].dy = (short)(current[0].dy + deltaY);
            }

            if (result != SuccessCode)
            {
                return result;
            }

            // In the first row, vector 1 copies the finished vector 0, because nothing above may
            // be used.
            if (row == firstRow)
            {
                current[1].dx = current[0].dx;
                current[1].dy = current[0].dy;
            }
            else if (column != perRow - 1)
            {
                above = macroblocks[index - perRow].mv;
                aboveRight = macroblocks[index - perRow + 1].mv;
                // The candidates are vector 0 (its left neighbour), above[3] (the bottom-right
                // vector of the macroblock above) and aboveRight[2].
                current[1].dx = MedianShort(current[0].dx, above[3].dx, aboveRight[2].dx);
                current[1].dy = MedianShort(current[0].dy, above[3].dy, aboveRight[2].dy);
            }
            else
            {
                above = macroblocks[index - perRow].mv;
                current[1].dx = MedianShort(current[0].dx, above[3].dx, 0);
                current[1].dy = MedianShort(current[0].dy, above[3].dy, 0);
            }

            if (limitedRange)
            {
                result = ClampMotionVector(current[1], -32, 31);
            }
            else if (!extendedUmv)
            {
                result = ClampMotionVector(current[1], -63, 63);
            }
            else
            {
                result = ReadMvdComponents(ref deltaX, ref deltaY);
                current[1].dx = (short)(current[1].dx + deltaX);
                current[1].dy = (short)(current[1].dy + deltaY);
            }

            if (result != SuccessCode)
            {
                return result;
            }

            // Vector 2 lies below vector 0 and beside left[3], the left macroblock's bottom-right
            // vector; when there is no left macroblock, 0 replaces it.
            if (column != 0)
            {
                left = macroblocks[index - 1].mv;
                current[2].dx = MedianShort(left[3].dx, current[0].dx, current[1].dx);
                current[2].dy = MedianShort(left[3].dy, current[0].dy, current[1].dy);
            }
            else
            {
                current[2].dx = MedianShort(0, current[0].dx, current[1].dx);
                current[2].dy = MedianShort(0, current[0].dy, current[1].dy);
            }

            if (limitedRange)
            {
                result = ClampMotionVector(current[2], -32, 31);
            }
            else if (!extendedUmv)
            {
                result = ClampMotionVector(current[2], -63, 63);
            }
            else
            {
                result = ReadMvdComponents(ref deltaX, ref deltaY);
                current[2].dx = (short)(current[2].dx + deltaX);
                current[2].dy = (short)(current[2].dy + deltaY);
            }

            if (result != SuccessCode)
            {
                return result;
            }

            // Vector 3 is predicted only from this macroblock's other three vectors, so it needs
            // no edge checks.
            current[3].dx = MedianShort(current[2].dx, current[0].dx, current[1].dx);
            current[3].dy = MedianShort(current[2].dy, current[0].dy, current[1].dy);

            if (limitedRange)
            {
                result = ClampMotionVector(current[3], -32, 31);
            }
            else if (!extendedUmv)
            {
                result = ClampMotionVector(current[3], -63, 63);
            }
            else
            {
                result = ReadMvdComponents(ref deltaX, ref deltaY);
                current[3].dx = (short)(current[3].dx + deltaX);
                current[3].dy = (short)(current[3].dy + deltaY);
            }

            return result;
        }

        /// <summary>
        /// Builds the 16x16 area at dstOffset from four overlapped 8x8 predictions, then adds each
        /// block's residual. For every block it picks a current vector and four neighbour vectors,
        /// passes the neighbours through ClampVectorToBounds into four reused objects along with
        /// the block's pixel position, and then calls BlendOverlappedBlock. Each blend must run
        /// before those objects are overwritten for the next block.
        /// </summary>
        private void ReconstructBlocks(H263Codec2.Macroblock[] macroblocks, int index, MediaCodec.MotionCore.MotionVector[] vectors, int column, int row, Model.BlockBounds bounds, byte[] dst, int dstOffset, int dstStride, byte[] src, int srcOffset, int srcStride, int cbp, short[] coefficients, int coefficientOffset)
        {
            int dx;
            int dy;
            int rounding;
            MediaCodec.MotionCore.MotionVector[] leftVectors;
            MediaCodec.MotionCore.MotionVector[] aboveVectors;
            MediaCodec.MotionCore.MotionVector[] rightVectors;
            int leftShift = 0;
            int aboveShift = 0;
            int rightShift = 0;
            MediaCodec.MotionCore.PictureHeader picture;

            picture = VideoSeq.VideoPicture;
            int perRow = picture.MacroBlockPerRow;
            MediaCodec.MotionCore.MotionVector left = new MediaCodec.MotionCore.MotionVector();
            MediaCodec.MotionCore.MotionVector above = new MediaCodec.MotionCore.MotionVector();
            MediaCodec.MotionCore.MotionVector right = new MediaCodec.MotionCore.MotionVector();
            MediaCodec.MotionCore.MotionVector below = new MediaCodec.MotionCore.MotionVector();

            // A neighbour that lies outside the picture or is coded Intra or IntraQ gives no
            // usable vectors, so the method reuses its own array with a shift. With rightShift 1,
            // rightVectors[rightShift] is vectors[1] and rightVectors[rightShift + 2] is
            // vectors[3]. Otherwise these two are the right macroblock's vectors[0] and
            // vectors[2].
            if (column == perRow - 1)
            {
                rightVectors = vectors;
                rightShift = 1;
            }
            else if (macroblocks[index + 1].type == Model.MacroBlockType.Intra || macroblocks[index + 1].type == Model.MacroBlockType.IntraQ)
            {
                rightVectors = vectors;
                rightShift = 1;
            }
            else
            {
                rightVectors = macroblocks[index + 1].mv;
                rightShift = 0;
            }

            // On the left, shift -1 maps indexes leftShift + 1 and leftShift + 3 to this
            // macroblock's own vectors 0 and 2, in place of the left macroblock's vectors 1 and 3.
            if (column == 0)
            {
                leftVectors = vectors;
                leftShift = -1;
            }
            else if (macroblocks[index - 1].type == Model.MacroBlockType.Intra || macroblocks[index - 1].type == Model.MacroBlockType.IntraQ)
            {
                leftVectors = vectors;
                leftShift = -1;
            }
            else
            {
                leftVectors = macroblocks[index - 1].mv;
                leftShift = 0;
            }

            // The above edge is tested against row 0, not against a first-row argument; shift -2
            // maps indexes 2 and 3 to this macroblock's own vectors 0 and 1.
            if (row == 0)
            {
                aboveVectors = vectors;
                aboveShift = -2;
            }
            else if (macroblocks[index - perRow].type == Model.MacroBlockType.Intra || macroblocks[index - perRow].type == Model.MacroBlockType.IntraQ)
            {
                aboveVectors = vectors;
                aboveShift = -2;
            }
            else
            {
                aboveVectors = macroblocks[index - perRow].mv;
                aboveShift = 0;
            }

            // Pixel position of the macroblock: column 3, row 2 gives (48, 32); the right-hand
            // blocks then use dx + 8 = 56 and the lower blocks dy + 8 = 40.
            dx = column * 16;
            dy = row * 16;
            rounding = picture.rtype;

            // For the top-left block, the right and below neighbours are this macroblock's vectors
            // 1 and 2.
            ClampVectorToBounds(leftVectors[leftShift + 1], left, bounds, dx, dy, 8);
            ClampVectorToBounds(aboveVectors[aboveShift + 2], above, bounds, dx, dy, 8);
            ClampVectorToBounds(vectors[1], right, bounds, dx, dy, 8);
            ClampVectorToBounds(vectors[2], below, bounds, dx, dy, 8);

            BlendOverlappedBlock(src, srcOffset, srcStride, dst, dstOffset, dstStride, vectors[0], left, right, above, below, rounding);

            ClampVectorToBounds(vectors[0], left, bounds, dx + 8, dy, 8);
            ClampVectorToBounds(aboveVectors[aboveShift + 3], above, bounds, dx + 8, dy, 8);
            ClampVectorToBounds(rightVectors[rightShift], right, bounds, dx + 8, dy, 8);
            ClampVectorToBounds(vectors[3], below, bounds, dx + 8, dy, 8);

            BlendOverlappedBlock(src, srcOffset + 8, srcStride, dst, dstOffset + 8, dstStride, vectors[1], left, right, above, below, rounding);

            ClampVectorToBounds(leftVectors[leftShift + 3], left, bounds, dx, dy + 8, 8);
            ClampVectorToBounds(vectors[0], above, bounds, dx, dy + 8, 8);
            ClampVectorToBounds(vectors[3], right, bounds, dx, dy + 8, 8);

            // The lower blocks pass their own vector (vectors[2] here, vectors[3] next) directly
            // as below, without ClampVectorToBounds; the below object filled earlier goes unused
            // for them.
            BlendOverlappedBlock(src, srcOffset + srcStride * 8, srcStride, dst, dstOffset + dstStride * 8, dstStride, vectors[2], left, right, above, vectors[2], rounding);

            ClampVectorToBounds(vectors[2], left, bounds, dx + 8, dy + 8, 8);
            ClampVectorToBounds(vectors[1], above, bounds, dx + 8, dy + 8, 8);
            ClampVectorToBounds(rightVectors[rightShift + 2], right, bounds, dx + 8, dy + 8, 8);

            BlendOverlappedBlock(src, srcOffset + 8 + srcStride * 8, srcStride, dst, dstOffset + 8 + dstStride * 8, dstStride, vectors[3], left, right, above, vectors[3], rounding);

            // Each block gets its own cbp bit, 8 for top-left down to 1 for bottom-right, and its
            // 64-coefficient slice at offset 0, 64, 128 or 192.
            AddResidual(cbp & 8, dst, dstOffset, dstStride, coefficients, coefficientOffset);
            AddResidual(cbp & 4, dst, dstOffset + 8, dstStride, coefficients, coefficientOffset + 64);
            AddResidual(cbp & 2, dst, dstOffset + dstStride * 8, dstStride, coefficients, coefficientOffset + 128);
            AddResidual(cbp & 1, dst, dstOffset + dstStride * 8 + 8, dstStride, coefficients, coefficientOffset + 192);
        }

        /// <summary>
        /// Forms one 8x8 block by predicting it five times from the same source offset, once with
        /// each vector. Each pixel then mixes the current prediction with one vertical and one
        /// horizontal neighbour prediction, using WeightTableA, WeightTableB and WeightTableC. Rows
        /// 0 to 3 take the above prediction and rows 4 to 7 the below one; columns 0 to 3 take the
        /// left prediction and columns 4 to 7 the right one. The return value is always 0.
        /// </summary>
        private int BlendOverlappedBlock(byte[] src, int srcOffset, int srcStride, byte[] dst, int dstOffset, int dstStride, MediaCodec.MotionCore.MotionVector current, MediaCodec.MotionCore.MotionVector left, MediaCodec.MotionCore.MotionVector right, MediaCodec.MotionCore.MotionVector above, MediaCodec.MotionCore.MotionVector below, int rounding)
        {
            int blockRow;
            int dstPos;
            int blockColumn;
            int predPos;

            byte[] currentPred;
            byte[] abovePred;
            byte[] belowPred;
            byte[] leftPred;
            byte[] rightPred;
            byte[] horizontal;
            byte[] vertical;

            currentPred = new byte[8 * 8];
            abovePred = new byte[8 * 8];
            belowPred = new byte[8 * 8];
            leftPred = new byte[8 * 8];
            rightPred = new byte[8 * 8];

            PredictBlock8ByVector(src, srcOffset, srcStride, currentPred, 0, 8, current, rounding);
            PredictBlock8ByVector(src, srcOffset, srcStride, abovePred, 0, 8, above, rounding);
            PredictBlock8ByVector(src, srcOffset, srcStride, belowPred, 0, 8, below, rounding);
            PredictBlock8ByVector(src, srcOffset, srcStride, leftPred, 0, 8, left, rounding);
            PredictBlock8ByVector(src, srcOffset, srcStride, rightPred, 0, 8, right, rounding);

            vertical = abovePred;
            blockRow = 0;
            predPos = 0;
            dstPos = dstOffset;

            while (blockRow < 8)
            {
                // horizontal resets to the left prediction at the start of each row, while
                // vertical switches to below once, at row 4, and keeps it.
                horizontal = leftPred;

                if (blockRow == 4)
                {
                    vertical = belowPred;
                }

                for (blockColumn = 0; blockColumn < 8; blockColumn++)
                {
                    if (blockColumn == 4)
                    {
                        horizontal = rightPred;
                    }

                    int t = predPos + blockColumn;
                    // Adding 4 before the shift by 3 divides by 8 with rounding half up: a
                    // weighted sum of 1004 gives 1008 >> 3 = 126.
                    dst[dstPos + blockColumn] = (byte)((currentPred[t] * WeightTableA[blockRow, blockColumn] + vertical[t] * WeightTableB[blockRow, blockColumn] + horizontal[t] * WeightTableC[blockRow, blockColumn] + 4) >> 3);
                }

                blockRow++;
                predPos += 8;
                dstPos += dstStride;
            }

            return 0;
        }

        /// <summary>
        /// Decodes a macroblock type and pattern from a code of up to 9 bits. The bits are only
        /// peeked, so nothing is consumed unless decoding succeeds. A code of 1 is Stuffing and
        /// takes 9 bits. A code of 64 or more is Intra, and a smaller one is IntraQ. A code of 0,
        /// or of 2 to 7, is an error that leaves mbType, cbp and the stream position unchanged.
        /// </summary>
        private int ReadCoefficient(ref Model.MacroBlockType mbType, ref int cbp)
        {
            Model.MacroBlockType type;
            int pattern;
            int length;
            uint code;

            code = BitStream.PeekBits(9);

            if (code == 1u)
            {
                type = Model.MacroBlockType.Stuffing;
                pattern = 0;
                length = 9;
            }
            else if (code >= 64u)
            {
                type = Model.MacroBlockType.Intra;
                // Code 192 gives 192 >> 6 = 3, which is Intra with cbp 3 over 3 bits; code 300
                // gives 4, so any code with the first bit set is Intra with cbp 0 over 1 bit.
                pattern = (int)code >> 6;

                if (pattern < 4)
                {
                    length = 3;
                }
                else
                {
                    pattern = 0;
                    length = 1;
                }
            }
            else
            {
                type = Model.MacroBlockType.IntraQ;
                // Code 16 gives 16 >> 3 = 2, which is IntraQ with cbp 2 over 6 bits; code 40 gives
                // 5, which is IntraQ with cbp 0 over 4 bits.
                pattern = (int)code >> 3;

                if (pattern >= 4)
                {
                    pattern = 0;
                    length = 4;
                }
                else if (code < 8u)
                {
                    ReportError(App.Metadata.Names.StringDecoder.Decode(289419369));
                    return ErrorCode;
                }
                else
                {
                    length = 6;
                }
            }

            BitStream.SkipBits(length);
            mbType = type;
            cbp = pattern;
            return SuccessCode;
        }

        /// <summary>
        /// Treats BitsLeft as the unread bits of the current byte: when part of that byte has been
        /// read, it sets the count back to 8 and advances the position by one, so reading resumes
        /// at the first bit of the next byte. With 8 or more bits left, nothing changes.
        /// </summary>
        private void AlignToByte()
        {
            if (BitStream.BitsLeft() < 8)
            {
                BitStream.SetBitsLeft(8);
                BitStream.SetPosition(BitStream.GetPosition() + 1);
            }
        }
    }
}
