/*
 * Measures how closely a reference block matches a current block as a sum of absolute pixel
 * differences over 8x8 or 16x16 pixels, and builds an 8x8 prediction that blends five motion
 * vectors. The cost methods return their result through the ref sum parameter and reset it first,
 * so its incoming value is ignored. When the sub-pixel position asks for it, they first
 * interpolate the reference through the base class luma predictors into a packed temporary buffer.
 */
namespace App.Compression.Motion
{
    internal sealed partial class H263Encoder : H263Codec.MotionCompensator
    {
        /// <summary>
        /// Sums absolute differences over an 8x8 block, advancing each buffer by its own stride per
        /// row, so the two blocks can lie in frames of different widths; the largest total is 64 ×
        /// 255 = 16320.
        /// </summary>
        private void SumAbsDiff8(byte[] current, int currentOffset, int currentStride, byte[] reference, int referenceOffset, int referenceStride, ref int sum)
        {
            sum = 0;
            int currentIndex = currentOffset;
            int referenceIndex = referenceOffset;
            for (int row = 0; row < 8; row++)
            {
                for (int column = 0; column < 8; column++)
                {
                    int difference = current[currentIndex + column] - reference[referenceIndex + column];
                    sum = sum + (difference >= 0 ? difference : -difference);
                }
                currentIndex += currentStride;
                referenceIndex += referenceStride;
            }
        }

        /// <summary>
        /// Only the bits above the lowest two of subPixelPosition select the phase, so 0 to 3
        /// compare integer pixels directly, while 5, for example, gives phase 1 and an interpolated
        /// reference.
        /// </summary>
        private void SubBlockCost8(byte[] current, int currentOffset, int currentStride, byte[] reference, int referenceOffset, int referenceStride, ref int sum, int subPixelPosition)
        {
            sum = 0;
            int phase = subPixelPosition >> 2;
            int currentIndex = currentOffset;
            if (phase != 0)
            {
                // The interpolated reference is written packed with stride 8, so predictionIndex
                // just counts up while only the current block moves by its own stride.
                byte[] prediction = new byte[64];
                PredictLuma8x8(reference, referenceOffset, referenceStride, prediction, 0, 8, phase, 1);
                int predictionIndex = 0;
                for (int row = 0; row < 8; row++)
                {
                    for (int column = 0; column < 8; column++)
                    {
                        int difference = current[currentIndex + column] - prediction[predictionIndex];
                        sum = sum + (difference >= 0 ? difference : -difference);
                        predictionIndex++;
                    }
                    currentIndex += currentStride;
                }
                // Returning here stops the direct comparison below from overwriting the
                // interpolated cost.
                return;
            }

            int referenceIndex = referenceOffset;
            for (int row = 0; row < 8; row++)
            {
                for (int column = 0; column < 8; column++)
                {
                    int difference = current[currentIndex + column] - reference[referenceIndex + column];
                    sum = sum + (difference >= 0 ? difference : -difference);
                }
                currentIndex += currentStride;
                referenceIndex += referenceStride;
            }
        }

        /// <summary>
        /// 16x16 form of SubBlockCost8 with the same phase rule, except that it passes 0 rather
        /// than 1 as the predictor's last argument; the largest total is 256 × 255 = 65280.
        /// </summary>
        private void SubBlockCost16(byte[] current, int currentOffset, int currentStride, byte[] reference, int referenceOffset, int referenceStride, ref int sum, int subPixelPosition)
        {
            sum = 0;
            int phase = subPixelPosition >> 2;
            int currentIndex = currentOffset;
            if (phase != 0)
            {
                byte[] prediction = new byte[256];
                base.PredictLuma16x16(reference, referenceOffset, referenceStride, prediction, 0, 16, phase, 0);
                int predictionIndex = 0;
                for (int row = 0; row < 16; row++)
                {
                    for (int column = 0; column < 16; column++)
                    {
                        int difference = current[currentIndex + column] - prediction[predictionIndex];
                        sum = sum + (difference >= 0 ? difference : -difference);
                        predictionIndex++;
                    }
                    currentIndex += currentStride;
                }
                return;
            }

            int referenceIndex = referenceOffset;
            for (int row = 0; row < 16; row++)
            {
                for (int column = 0; column < 16; column++)
                {
                    int difference = current[currentIndex + column] - reference[referenceIndex + column];
                    // Testing > rather than >= gives the same value, since negating a zero
                    // difference is still zero.
                    sum = sum + (difference > 0 ? difference : -difference);
                }
                currentIndex += currentStride;
                referenceIndex += referenceStride;
            }
        }

        /// <summary>
        /// All five predictions use the same reference position and rounding and differ only by
        /// vector: the block's own vector, then the above, below, left and right vectors.
        /// </summary>
        private void EvaluateMacroBlock(byte[] reference, int referenceOffset, int referenceStride, byte[] destination, int destinationOffset, int destinationStride, MediaCodec.MotionCore.MotionVector current, MediaCodec.MotionCore.MotionVector left, MediaCodec.MotionCore.MotionVector right, MediaCodec.MotionCore.MotionVector above, MediaCodec.MotionCore.MotionVector below, int rounding)
        {
            byte[] currentPrediction = new byte[64];
            byte[] abovePrediction = new byte[64];
            byte[] belowPrediction = new byte[64];
            byte[] leftPrediction = new byte[64];
            byte[] rightPrediction = new byte[64];
            this.PredictBlock8ByVector(reference, referenceOffset, referenceStride, currentPrediction, 0, 8, current, rounding);
            this.PredictBlock8ByVector(reference, referenceOffset, referenceStride, abovePrediction, 0, 8, above, rounding);
            this.PredictBlock8ByVector(reference, referenceOffset, referenceStride, belowPrediction, 0, 8, below, rounding);
            this.PredictBlock8ByVector(reference, referenceOffset, referenceStride, leftPrediction, 0, 8, left, rounding);
            this.PredictBlock8ByVector(reference, referenceOffset, referenceStride, rightPrediction, 0, 8, right, rounding);

            // The vertical neighbour is the above prediction for rows 0 to 3 and switches to below
            // from row 4 on; it is not reset per row.
            byte[] vertical = abovePrediction;
            int rowStart = 0;
            int outputIndex = destinationOffset;
            for (int row = 0; row < 8; row++)
            {
                // The horizontal neighbour restarts as left on every row and switches to right at
                // column 4, so each 4x4 quadrant mixes its two nearest neighbours.
                byte[] horizontal = leftPrediction;
                if (row == 4)
                {
                    vertical = belowPrediction;
                }
                for (int column = 0; column < 8; column++)
                {
                    if (column == 4)
                    {
                        horizontal = rightPrediction;
                    }
                    int index = rowStart + column;
                    // Because + binds tighter than >>, this adds 4 and shifts by 3, dividing by 8
                    // with rounding. With samples of 100 and weights 4, 2 and 2, (400 + 200 + 200
                    // + 4) >> 3 = 100. The byte cast keeps only the low 8 bits, so the three
                    // weights at a position must total at most 8.
                    destination[outputIndex + column] = (byte)(currentPrediction[index] * intraScanTable[row, column] + vertical[index] * interScanTable[row, column] + horizontal[index] * chromaScanTable[row, column] + 4 >> 3);
                }
                rowStart += 8;
                outputIndex += destinationStride;
            }
        }
    }
}
