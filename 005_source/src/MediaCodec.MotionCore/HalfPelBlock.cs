/*
 * Builds motion-compensated predictions of 8x8 sample blocks from a reference picture using motion
 * vectors in half-sample units. In each axis the vector's low bit picks, through
 * DispatchByFraction or DispatchByFractionAlt, a plain copy or a two- or four-sample average, and
 * its other bits shift the source position. The Put helpers overwrite dst. The Alt path and its
 * Average helpers blend the new prediction into what dst already holds, so dst must hold an
 * earlier prediction first. Samples are stored in sbyte arrays and read as unsigned 0..255 through
 * the 0xff mask.
 */
using App.Sampling.SampleSizes;

namespace MediaCodec.MotionCore
{
    internal struct HalfPelBlock
    {
		/// <summary>
		/// Predicts a 16x16 area as four 8x8 quadrants that share one vector, moving x and y by 8
		/// for each quadrant.
		/// </summary>
		public static void InterpolateQuadrants(sbyte[] dst, int dstOffset, sbyte[] src, int srcOffset, int x, int y, int mvX, int mvY, int stride, bool noRound)
        {
            DispatchByFraction(dst, dstOffset, src, srcOffset, x, y, mvX, mvY, stride, noRound);
            DispatchByFraction(dst, dstOffset, src, srcOffset, x + 8, y, mvX, mvY, stride, noRound);
            DispatchByFraction(dst, dstOffset, src, srcOffset, x, y + 8, mvX, mvY, stride, noRound);
            DispatchByFraction(dst, dstOffset, src, srcOffset, x + 8, y + 8, mvX, mvY, stride, noRound);
        }
		public static void DispatchByFraction(sbyte[] dst, int dstOffset, sbyte[] src, int srcOffset, int x, int y, int mvX, int mvY, int stride, bool noRound)
        {
            // The arithmetic shift floors, so mvX = -3 gives ofsx = -2 with the half bit set,
            // meaning 1.5 samples to the left.
            var ofsx = (mvX >> 1);
            var ofsy = (mvY >> 1);
            // dst and src use the same block offset blk and one stride; only src is also moved by
            // the vector offset tmp.
            var tmp = (ofsy * stride) + ofsx;
            var blk = y * stride + x;
            // The index puts the horizontal half bit high and the vertical one low. For example,
            // mvX = 5 and mvY = 2 give (1<<1)|0 = 2, so horizontal interpolation runs at offset
            // two right and one down.
            switch ((((mvX & 1) << 1) | (mvY & 1)))
            {
                case 0:
                    BlockCopier.CopyRow(dst, dstOffset + blk, src, srcOffset + blk + tmp, stride);
                    break;
                case 1:
                    PutVertical(dst, dstOffset + blk, src, srcOffset + blk + tmp, stride, noRound);
                    break;
                case 2:
                    PutHorizontal(dst, dstOffset + blk, src, srcOffset + blk + tmp, stride, noRound);
                    break;
                default:
                    PutDiagonal(dst, dstOffset + blk, src, srcOffset + blk + tmp, stride, noRound);
                    break;
            }
        }
		/// <summary>
		/// Picks cases the same way as DispatchByFraction, but each case averages its prediction
		/// with the current dst contents instead of replacing them.
		/// </summary>
		public static void DispatchByFractionAlt(sbyte[] dst, int dstOffset, sbyte[] src, int srcOffset, int x, int y, int mvX, int mvY, int stride, bool noRound)
        {
            var ofsx = (mvX >> 1);
            var ofsy = (mvY >> 1);
            var tmp = (ofsy * stride) + ofsx;
            var blk = y * stride + x;
            switch ((((mvX & 1) << 1) | (mvY & 1)))
            {
                case 0:
                    CopyAverageBlock(dst, dstOffset + blk, src, srcOffset + blk + tmp, stride);
                    break;
                case 1:
                    AverageVertical(dst, dstOffset + blk, src, srcOffset + blk + tmp, stride, noRound);
                    break;
                case 2:
                    AverageHorizontal(dst, dstOffset + blk, src, srcOffset + blk + tmp, stride, noRound);
                    break;
                default:
                    AverageDiagonal(dst, dstOffset + blk, src, srcOffset + blk + tmp, stride, noRound);
                    break;
            }
        }
		/// <summary>
		/// Reads nine columns per row, so src needs one sample past the right edge of the block.
		/// </summary>
		private static void PutHorizontal(sbyte[] dst, int dstOffset, sbyte[] src, int srcOffset, int stride, bool noRound)
        {
            var rnd = noRound ? 0 : 1;
            for (var j = 0; j < 8 * stride; j += stride)
            {
                for (var i = 0; i < 8; i++)
                {
                    // Rounds half up unless noRound is set: samples 10 and 13 give (10+13+1)>>1 =
                    // 12, or 11 with noRound.
                    dst[dstOffset + j + i] = (sbyte)(((src[srcOffset + j + i] & 0xff) + (src[srcOffset + j + i + 1] & 0xff) + rnd) >> 1);
                }
            }
        }
		private static void AverageHorizontal(sbyte[] dst, int dstOffset, sbyte[] src, int srcOffset, int stride, bool noRound)
        {
            var rnd = noRound ? 0 : 1;
            for (var j = 0; j < 8 * stride; j += stride)
            {
                for (var i = 0; i < 8; i++)
                {
                    // The interpolated value is then averaged with the existing dst sample,
                    // rounding up through +1 whatever noRound is.
                    dst[dstOffset + j + i] = (sbyte)(((((src[srcOffset + j + i] & 0xff) + (src[srcOffset + j + i + 1] & 0xff) + rnd) >> 1) + (dst[dstOffset + j + i] & 0xff) + 1) >> 1);
                }
            }
        }
		/// <summary>
		/// Reads nine rows, so src needs one row below the block.
		/// </summary>
		private static void PutVertical(sbyte[] dst, int dstOffset, sbyte[] src, int srcOffset, int stride, bool noRound)
        {
            var rnd = noRound ? 0 : 1;
            for (var j = 0; j < 8 * stride; j += stride)
            {
                for (var i = 0; i < 8; i++)
                {
                    dst[dstOffset + j + i] = (sbyte)(((src[srcOffset + j + i] & 0xff) + (src[srcOffset + j + i + stride] & 0xff) + rnd) >> 1);
                }
            }
        }
		private static void AverageVertical(sbyte[] dst, int dstOffset, sbyte[] src, int srcOffset, int stride, bool noRound)
        {
            var rnd = noRound ? 0 : 1;
            for (var j = 0; j < 8 * stride; j += stride)
            {
                for (var i = 0; i < 8; i++)
                {
                    dst[dstOffset + j + i] = (sbyte)(((((src[srcOffset + j + i] & 0xff) + (src[srcOffset + j + i + stride] & 0xff) + rnd) >> 1) + (dst[dstOffset + j + i] & 0xff) + 1) >> 1);
                }
            }
        }
		private static void PutDiagonal(sbyte[] dst, int dstOffset, sbyte[] src, int srcOffset, int stride, bool noRound)
        {
            var rnd = noRound ? 0 : 1;
            for (var j = 0; j < 8 * stride; j += stride)
            {
                for (var i = 0; i < 8; i++)
                {
                    // The fixed +1 plus rnd normally adds 2, which rounds the four-sample mean
                    // half up; with noRound it adds only 1.
                    dst[dstOffset + j + i] = (sbyte)(((src[srcOffset + j + i] & 0xff) + (src[srcOffset + j + i + 1] & 0xff) + (src[srcOffset + j + i + stride] & 0xff) + (src[srcOffset + j + i + stride + 1] & 0xff) + 1 + rnd) >> 2);
                }
            }
        }
		private static void AverageDiagonal(sbyte[] dst, int dstOffset, sbyte[] src, int srcOffset, int stride, bool noRound)
        {
            var rnd = noRound ? 0 : 1;
            for (var j = 0; j < 8 * stride; j += stride)
            {
                for (var i = 0; i < 8; i++)
                {
                    // In this helper the blend with the existing dst sample also uses rnd, so
                    // noRound changes this second average as well.
                    dst[dstOffset + j + i] = (sbyte)(((((src[srcOffset + j + i] & 0xff) + (src[srcOffset + j + i + 1] & 0xff) + (src[srcOffset + j + i + stride] & 0xff) + (src[srcOffset + j + i + stride + 1] & 0xff) + 1 + rnd) >> 2) + (dst[dstOffset + j + i] & 0xff) + rnd) >> 1);
                }
            }
        }
		/// <summary>
		/// Handles the whole-sample case of the Alt path by averaging src into dst in place,
		/// rounding up, over eight rows.
		/// </summary>
		public static void CopyAverageBlock(sbyte[] dst, int dstOffset, sbyte[] src, int srcOffset, int stride)
        {
            AverageRows(dst, dstOffset, dst, dstOffset, src, srcOffset, stride, false, 8);
        }

		/// <summary>
		/// Moves all three offsets by the same stride on each row, so dst, src1 and src2 must share
		/// one layout. rows sets the height and the width is fixed at 8. Each output reads only its
		/// own position, so src1 may be the same array as dst.
		/// </summary>
		private static void AverageRows(sbyte[] dst, int dstOffset, sbyte[] src1, int src1Offset, sbyte[] src2, int src2Offset, int stride, bool noRound, int rows)
        {
            // rnd is 1 unless noRound is set, the same rule the Put helpers use.
            var rnd = 1 - (noRound ? 1:0);
            for (var j = 0; j < rows; j++)
            {
                for (var i = 0; i < 8; i++)
                {
                    dst[dstOffset + i] = (sbyte)(((src1[src1Offset + i] & 0xff) + (src2[src2Offset + i] & 0xff) + rnd) >> 1);
                }
                dstOffset += stride;
                src1Offset += stride;
                src2Offset += stride;
            }
        }
    }
}
