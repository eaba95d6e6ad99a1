/*
 * Scales stored motion vectors by the temporal distances trb and trd into forward and backward
 * vectors, bounds them, and derives chroma vectors either per 8x8 subblock or for the whole
 * macroblock. A second method builds a predictor from neighbouring vectors, then either adds
 * decoded differences or clamps it by mode.
 */
namespace H263Codec
{
    using MediaCodec.MotionCore;

    internal partial class H263Encoder : MotionCompensator
    {
        private void DeriveChromaVectors(MotionVector[] vectors, MotionVector[] forward, MotionVector[] backward, MotionVector forwardChroma, MotionVector backwardChroma, int trd, int trb, Model.MacroBlockType mbType, int x, int y, Model.BlockBounds lumaBounds, Model.BlockBounds chromaBounds)
        {
            // Guards the divisions below: if both are zero they become 1, otherwise trd takes trb,
            // so forward equals the stored vector and backward is zero.
            if (trd == 0)
            {
                if (trb == 0)
                {
                    trb = (trd = 1);
                }
                else
                {
                    trd = trb;
                }
            }
            if (mbType == Model.MacroBlockType.Inter4V || mbType == Model.MacroBlockType.Inter4VQ)
            {
                for (int i = 0; i < 4; i++)
                {
                    // Division truncates toward zero: trb 1, trd 2 and dx 5 give forward 5*1/2 = 2
                    // and backward (1-2)*5/2 = -2.
                    forward[i].Set(vectors[i].dx * trb / trd, vectors[i].dy * trb / trd);
                    backward[i].Set((trb - trd) * vectors[i].dx / trd, (trb - trd) * vectors[i].dy / trd);
                }
                base.PredictFourSubblocks(forward, forward, lumaBounds, x, y, 8);
                base.PredictFourSubblocks(backward, backward, lumaBounds, x, y, 8);
                this.DeriveChromaVector(forward, forwardChroma);
                this.DeriveChromaVector(backward, backwardChroma);
                // Chroma is addressed at half the luma position with 8-pixel blocks, while the
                // single-vector path bounds luma as one 16-pixel block.
                this.ClampVectorToBounds(forwardChroma, forwardChroma, chromaBounds, x >> 1, y >> 1, 8);
                this.ClampVectorToBounds(backwardChroma, backwardChroma, chromaBounds, x >> 1, y >> 1, 8);
                return;
            }
            forward[0].Set(vectors[0].dx * trb / trd, vectors[0].dy * trb / trd);
            backward[0].Set((trb - trd) * vectors[0].dx / trd, (trb - trd) * vectors[0].dy / trd);
            this.ClampVectorToBounds(forward[0], forward[0], lumaBounds, x, y, 0x10);
            this.ClampVectorToBounds(backward[0], backward[0], lumaBounds, x, y, 0x10);
            this.CopyRoundedVector(forward[0], forwardChroma);
            this.CopyRoundedVector(backward[0], backwardChroma);
        }

        private int PredictMotionVector(MotionVector[] vectors, MotionVector predictor, int startRow, int row, int column)
        {
            PictureHeader picture = VideoSeq.VideoPicture;
            int mbPerRow = picture.MacroBlockPerRow;
            // All three neighbours come from one column-indexed array, and vectors[column + 1] is
            // read even in the last column, so the array needs at least MacroBlockPerRow + 1
            // entries.
            MotionVector left = column > 0 ? vectors[column - 1] : null;
            MotionVector above = vectors[column];
            MotionVector aboveRight = vectors[column + 1];
            int result = 0;
            // Order matters: the startRow test comes before the last-column test, so a last-column
            // block in startRow copies its left neighbour; elsewhere a missing neighbour enters
            // MedianShort as 0.
            if (row == startRow && column == 0)
            {
                predictor.dx = 0;
                predictor.dy = 0;
            }
            else if (column == 0)
            {
                predictor.dx = this.MedianShort(0, above.dx, aboveRight.dx);
                predictor.dy = this.MedianShort(0, above.dy, aboveRight.dy);
            }
            else if (row == startRow)
            {
                predictor.dx = left.dx;
                predictor.dy = left.dy;
            }
            else if (column == mbPerRow - 1)
            {
                predictor.dx = this.MedianShort(0, left.dx, above.dx);
                predictor.dy = this.MedianShort(0, left.dy, above.dy);
            }
            else
            {
                predictor.dx = this.MedianShort(left.dx, above.dx, aboveRight.dx);
                predictor.dy = this.MedianShort(left.dy, above.dy, aboveRight.dy);
            }
            // With oppmodes.UMV the decoded differences are added unclamped, and the short cast
            // wraps sums outside -32768..32767; otherwise the limits are -63..63 under Modes.UMV,
            // else -32..31.
            if (picture.oppmodes.UMV != 0)
            {
                int deltaX = 0;
                int deltaY = 0;
                result = this.ReadMvdComponents(ref deltaX, ref deltaY);
                predictor.dx = (short)(predictor.dx + deltaX);
                predictor.dy = (short)(predictor.dy + deltaY);
            }
            else if (picture.Modes.UMV != 0)
            {
                result = this.ClampMotionVector(predictor, -63, 63);
            }
            else
            {
                result = this.ClampMotionVector(predictor, -32, 31);
            }
            return result;
        }
    }
}
