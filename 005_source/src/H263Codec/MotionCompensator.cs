/*
 * Supplies the sample-level building blocks of motion-compensated prediction for a codec working
 * on 8x8 and 16x16 blocks of byte planes. Motion vectors are counted in half-pel units, and each
 * use splits them into a whole-pel offset (ChromaBlockIndex or ChromaBlockOffset) and a phase
 * (HalfPelPhase). The Predict methods then copy or average the reference samples into a
 * destination. Residual methods add decoded shorts onto a prediction, and the clamp helpers keep
 * vectors inside a bounding rectangle. DeriveChromaVector turns four block vectors into one chroma
 * vector, and FilterEdge smooths block edges afterwards.
 */
using System;
namespace H263Codec
{
	/// <summary>
	/// Its only state is the rounding table below; every other member works purely on its
	/// arguments, and almost all are protected, so derived types call them.
	/// </summary>
	internal class MotionCompensator
	{
		/// <summary>
		/// Sixteen entries indexed by the low four bits of the summed vector magnitude in
		/// DeriveChromaVector; the bits above those add 2 per step of 16.
		/// </summary>
		public byte[] h263_cCbCrMvRound16 = new byte[]{0, 0, 0, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 2, 2};
		public MotionCompensator()
		{
		}
		protected int Maximum(int first, int second)
		{
			if (first > second)
			{
				return first;
			}
			return second;
		}
		protected int Minimum(int first, int second)
		{
			if (first > second)
			{
				return second;
			}
			return first;
		}
		protected void Swap<T>(ref T first, ref T second)
		{
			T temp = first;
			first = second;
			second = temp;
		}
		/// <summary>
		/// Rounds toward zero instead of toward minus infinity: 3 gives 1, and -3 gives (-2)
		/// &gt;&gt; 1 = -1.
		/// </summary>
		protected int DivideByTwo(int value)
		{
			if (value >= 0)
			{
				return value >> 1;
			}
			return value + 1 >> 1;
		}
		/// <summary>
		/// Halves but keeps any odd bit as a half step: 5 gives 2 | 1 = 3, 6 gives 3, and -3 gives
		/// -2 | 1 = -1.
		/// </summary>
		protected int HalveKeepingLowBit(int value)
		{
			return value >> 1 | value & 1;
		}
		protected double ClampToRange(double value, double min, double max)
		{
			if (value < min)
			{
				value = min;
			}
			else if (value > max)
			{
				value = max;
			}
			return value;
		}
		protected double RaiseToMinimum(double value, double min)
		{
			if (value < min)
			{
				value = min;
			}
			return value;
		}
		protected double CapToLimit(double value, double limit)
		{
			if (value > limit)
			{
				value = limit;
			}
			return value;
		}
		protected int ClampIntoRange(int value, int min, int max)
		{
			if (value < min)
			{
				value = min;
			}
			else if (value > max)
			{
				value = max;
			}
			return value;
		}
		protected int CapIntToLimit(int value, int limit)
		{
			if (value > limit)
			{
				value = limit;
			}
			return value;
		}
		protected int Absolute(int value)
		{
			if (value <= 0)
			{
				return -value;
			}
			return value;
		}
		/// <summary>
		/// After the swap first &lt;= second; whichever of the three lies between the others is
		/// returned, so (9, 2, 5) yields 5.
		/// </summary>
		protected short MedianShort(short first, short second, short third)
		{
			short temp;
			if (first > second)
			{
				temp = first;
				first = second;
				second = temp;
			}
			if (second <= third)
			{
				return second;
			}
			if (third >= first)
			{
				return third;
			}
			return first;
		}
		protected void ClearEightShorts(short[] values)
		{
			Array.Clear(values, 0, 8);
		}
		protected void ClearBlockShorts(short[] values)
		{
			Array.Clear(values, 0, 64);
		}
		protected void ClearBlockShortsAt(short[] values, int offset)
		{
			Array.Clear(values, offset, 64);
		}
		protected void FillBytes(byte value, byte[] dest, int offset, int count)
		{
			int i;
			for (i = 0; i < count; i++)
			{
				dest[offset + i] = value;
			}
		}
		protected void FillInts(int value, int[] dest, int offset, int count)
		{
			int i;
			for (i = 0; i < count; i++)
			{
				dest[offset + i] = value;
			}
		}
		/// <summary>
		/// Bit 0 of phase selects horizontal half-pel averaging and bit 1 vertical; interpolated
		/// cases read one column right of the block and one row below it, so the source needs 9x9
		/// valid samples.
		/// </summary>
		protected void PredictLuma8x8(byte[] src, int srcOffset, int srcStride, byte[] dst, int dstOffset, int dstStride, int phase, int rounding)
		{
			int s, d, below, i;
			int end = srcOffset + 8 * srcStride;
			bool halfX = (phase & 1) > 0;
			bool halfY = (phase & 2) > 0;
			if (!halfX && !halfY)
			{
				for (s = srcOffset, d = dstOffset; s < end; s += srcStride, d += dstStride)
				{
					Array.Copy(src, s, dst, d, 8);
				}
			}
			else if (halfX && halfY)
			{
				for (s = srcOffset, d = dstOffset, below = srcOffset + srcStride; s < end; s += srcStride, d += dstStride, below += srcStride)
				{
					for (i = 0; i < 8; i++)
					{
						// Four-tap average; rounding (0 or 1) lowers the added constant, so
						// 10+11+10+11 gives 11 with rounding 0 and 10 with rounding 1.
						dst[d + i] = (byte)(src[s + i] + src[s + i + 1] + src[below + i] + src[below + i + 1] + 2 - rounding >> 2);
					}
				}
			}
			else if (halfX)
			{
				for (s = srcOffset, d = dstOffset; s < end; s += srcStride, d += dstStride)
				{
					for (i = 0; i < 8; i++)
					{
						// Samples 10 and 11 give (21 + 1) >> 1 = 11 when rounding is 0 and 21 >> 1
						// = 10 when it is 1.
						dst[d + i] = (byte)(src[s + i] + src[s + i + 1] + 1 - rounding >> 1);
					}
				}
			}
			else
			{
				for (s = srcOffset, d = dstOffset, below = srcOffset + srcStride; s < end; s += srcStride, d += dstStride, below += srcStride)
				{
					for (i = 0; i < 8; i++)
					{
						dst[d + i] = (byte)(src[s + i] + src[below + i] + 1 - rounding >> 1);
					}
				}
			}
		}
		/// <summary>
		/// Same four phase cases as PredictLuma8x8 over 16 rows and columns, so interpolated cases
		/// need a 17x17 source area.
		/// </summary>
		protected void PredictLuma16x16(byte[] src, int srcOffset, int srcStride, byte[] dst, int dstOffset, int dstStride, int phase, int rounding)
		{
			int s, d, below, i;
			int end = srcOffset + 16 * srcStride;
			bool halfX = (phase & 1) > 0;
			bool halfY = (phase & 2) > 0;
			if (!halfX && !halfY)
			{
				for (s = srcOffset, d = dstOffset; s < end; s += srcStride, d += dstStride)
				{
					Array.Copy(src, s, dst, d, 16);
				}
			}
			else if (halfX && halfY)
			{
				for (s = srcOffset, d = dstOffset, below = srcOffset + srcStride; s < end; s += srcStride, d += dstStride, below += srcStride)
				{
					for (i = 0; i < 16; i++)
					{
						dst[d + i] = (byte)(src[s + i] + src[s + i + 1] + src[below + i] + src[below + i + 1] + 2 - rounding >> 2);
					}
				}
			}
			else if (halfX)
			{
				for (s = srcOffset, d = dstOffset; s < end; s += srcStride, d += dstStride)
				{
					for (i = 0; i < 16; i++)
					{
						dst[d + i] = (byte)(src[s + i] + src[s + i + 1] + 1 - rounding >> 1);
					}
				}
			}
			else
			{
				for (s = srcOffset, d = dstOffset, below = srcOffset + srcStride; s < end; s += srcStride, d += dstStride, below += srcStride)
				{
					for (i = 0; i < 16; i++)
					{
						dst[d + i] = (byte)(src[s + i] + src[below + i] + 1 - rounding >> 1);
					}
				}
			}
		}
		protected void CopyBytes(byte[] src, int srcOffset, byte[] dst, int dstOffset, int count)
		{
			Array.Copy(src, srcOffset, dst, dstOffset, count);
		}
		protected void CopyShorts(short[] src, int srcOffset, short[] dst, int dstOffset, int count)
		{
			Array.Copy(src, srcOffset, dst, dstOffset, count);
		}
		/// <summary>
		/// Only the source offset drives the loop; the destination offset advances separately by
		/// its own stride after each 16-byte row.
		/// </summary>
		protected void CopyRows16(byte[] src, int srcOffset, int srcStride, byte[] dst, int dstOffset, int dstStride)
		{
			int s;
			int end = srcOffset + 16 * srcStride;
			for (s = srcOffset; s < end; s += srcStride)
			{
				Array.Copy(src, s, dst, dstOffset, 16);
				dstOffset += dstStride;
			}
		}
		protected void CopyRows8(byte[] src, int srcOffset, int srcStride, byte[] dst, int dstOffset, int dstStride)
		{
			int s;
			int end = srcOffset + 8 * srcStride;
			for (s = srcOffset; s < end; s += srcStride)
			{
				Array.Copy(src, s, dst, dstOffset, 8);
				dstOffset += dstStride;
			}
		}
		protected void ClampIntByRef(ref int value, int min, int max)
		{
			if (value < min)
			{
				value = min;
			}
			else if (value > max)
			{
				value = max;
			}
		}
		protected void ClampShortByRef(ref short value, int min, int max)
		{
			if (value < min)
			{
				value = (short)min;
			}
			else if (value > max)
			{
				value = (short)max;
			}
		}
		protected void CapReferenceToLimit(ref int value, int limit)
		{
			if (value > limit)
			{
				value = limit;
			}
		}
		/// <summary>
		/// Adds an 8x8 residual onto dst in place and clamps each sum to 1..255 before storing it.
		/// </summary>
		private void AddResidualBlock(short[] residual, int residualOffset, int residualStride, byte[] dst, int dstOffset, int dstStride)
		{
			int row, col;
			int end = residualOffset + 8 * residualStride;
			for (row = residualOffset; row < end; row += residualStride)
			{
				for (col = 0; col < 8; col++)
				{
					int sum = dst[dstOffset + col] + residual[row + col];
					this.ClampIntByRef(ref sum, 1, 255);
					dst[dstOffset + col] = (byte)sum;
				}
				dstOffset += dstStride;
			}
		}
		/// <summary>
		/// Splits the half-pel vector into a whole-pel source offset and a phase, then predicts a
		/// 16x16 block; a vector of (-3, 2) moves the source by -2 columns and 1 row and uses phase
		/// 1.
		/// </summary>
		protected void PredictBlock16ByVector(byte[] src, int srcOffset, int srcStride, byte[] dst, int dstOffset, int dstStride, MediaCodec.MotionCore.MotionVector vector, int rounding)
		{
			PredictBlockOfSize(16, src, srcOffset + this.ChromaBlockIndex(vector.dx, vector.dy, srcStride), srcStride, dst, dstOffset, dstStride, this.HalfPelPhase(vector.dx, vector.dy), rounding);
		}
		protected void PredictBlock8ByVector(byte[] src, int srcOffset, int srcStride, byte[] dst, int dstOffset, int dstStride, MediaCodec.MotionCore.MotionVector vector, int rounding)
		{
			PredictBlockOfSize(8, src, srcOffset + this.ChromaBlockIndex(vector.dx, vector.dy, srcStride), srcStride, dst, dstOffset, dstStride, this.HalfPelPhase(vector.dx, vector.dy), rounding);
		}
		/// <summary>
		/// General form of the fixed-size predictors; for interpolated phases it reads size+1
		/// columns and size+1 rows from the source.
		/// </summary>
		protected void PredictBlockOfSize(int size, byte[] src, int srcOffset, int srcStride, byte[] dst, int dstOffset, int dstStride, int phase, int rounding)
		{
			int s, d, below, i;
			int end = srcOffset + size * srcStride;
			bool halfX = (phase & 1) > 0;
			bool halfY = (phase & 2) > 0;
			if (!halfX && !halfY)
			{
				for (s = srcOffset, d = dstOffset; s < end; s += srcStride, d += dstStride)
				{
					Array.Copy(src, s, dst, d, size);
				}
			}
			else if (halfX && halfY)
			{
				for (s = srcOffset, d = dstOffset, below = srcOffset + srcStride; s < end; s += srcStride, d += dstStride, below += srcStride)
				{
					for (i = 0; i < size; i++)
					{
						dst[d + i] = (byte)(src[s + i] + src[s + i + 1] + src[below + i] + src[below + i + 1] + 2 - rounding >> 2);
					}
				}
			}
			else if (halfX)
			{
				for (s = srcOffset, d = dstOffset; s < end; s += srcStride, d += dstStride)
				{
					for (i = 0; i < size; i++)
					{
						dst[d + i] = (byte)(src[s + i] + src[s + i + 1] + 1 - rounding >> 1);
					}
				}
			}
			else
			{
				for (s = srcOffset, d = dstOffset, below = srcOffset + srcStride; s < end; s += srcStride, d += dstStride, below += srcStride)
				{
					for (i = 0; i < size; i++)
					{
						dst[d + i] = (byte)(src[s + i] + src[below + i] + 1 - rounding >> 1);
					}
				}
			}
		}
		/// <summary>
		/// Clamps the vectors of the four size-by-size quadrants of a 2*size block, each against
		/// its own top-left corner, writing into results in the order top-left, top-right,
		/// bottom-left, bottom-right.
		/// </summary>
		protected void PredictFourSubblocks(MediaCodec.MotionCore.MotionVector[] vectors, MediaCodec.MotionCore.MotionVector[] results, Model.BlockBounds bounds, int x, int y, int size)
		{
			this.ClampVectorToBounds(vectors[0], results[0], bounds, x, y, size);
			this.ClampVectorToBounds(vectors[1], results[1], bounds, x + size, y, size);
			this.ClampVectorToBounds(vectors[2], results[2], bounds, x, y + size, size);
			this.ClampVectorToBounds(vectors[3], results[3], bounds, x + size, y + size, size);
		}
		/// <summary>
		/// Packs the low bits of the vector into bits 2 and 3, giving 0, 4, 8 or 12; this layout
		/// differs from HalfPelPhase, which gives 0 to 3.
		/// </summary>
		protected int HalfPelIndex(MediaCodec.MotionCore.MotionVector vector)
		{
			return ((vector.dy & 1) << 2) + ((vector.dx & 1) << 3);
		}
		protected int ChromaBlockIndex(int dx, int dy, int stride)
		{
			// Arithmetic shift floors toward minus infinity, so dx = -3 half-pels gives -2 whole
			// pels, and HalfPelPhase adds the remaining half.
			return (dx >> 1) + stride * (dy >> 1);
		}
		protected int HalfPelPhase(int dx, int dy)
		{
			return ((dy & 1) << 1) + (dx & 1);
		}
		/// <summary>
		/// The residual is read as a packed block with stride 8, while dst uses the caller's
		/// stride.
		/// </summary>
		protected void StoreResidualBlock(byte[] dst, int dstOffset, short[] residual, int residualOffset, int dstStride)
		{
			this.AddResidualBlock(residual, residualOffset, 8, dst, dstOffset, dstStride);
		}
		protected void FillBlockBytes(byte[] dst, int offset, int stride, byte value)
		{
			int row, col;
			int position = offset;
			for (row = 0; row < 8; row++)
			{
				for (col = 0; col < 8; col++)
				{
					dst[position + col] = value;
				}
				position += stride;
			}
		}
		/// <summary>
		/// A value at or above max yields max, which equals the value when it is exactly max.
		/// </summary>
		protected void ClampShortIntoOut(short value, int min, int max, ref short result)
		{
			if (value < min)
			{
				result = (short)min;
			}
			else if (value >= max)
			{
				result = (short)max;
			}
			else
			{
				result = value;
			}
		}
		/// <summary>
		/// Bounds are in pixels and vectors in half-pels, hence the doubling; with bounds.x 0,
		/// width 176, x 160 and size 16, dx is kept within -320..0, so the block stays inside the
		/// rectangle.
		/// </summary>
		protected void ClampVectorToBounds(MediaCodec.MotionCore.MotionVector vector, MediaCodec.MotionCore.MotionVector result, Model.BlockBounds bounds, int x, int y, int size)
		{
			this.ClampShortIntoOut(vector.dx, bounds.x - x << 1, bounds.x - x + bounds.width - size << 1, ref result.dx);
			this.ClampShortIntoOut(vector.dy, bounds.y - y << 1, bounds.y - y + bounds.height - size << 1, ref result.dy);
		}
		protected void FillShortBlock(short value, short[] dest, int offset)
		{
			int i;
			for (i = 0; i < 64; i++)
			{
				dest[offset + i] = value;
			}
		}
		protected void PredictChromaFromResidual(byte[] src, int srcOffset, int srcStride, short[] residual, int residualOffset, byte[] dst, int dstOffset, int dstStride, MediaCodec.MotionCore.MotionVector vector, int rounding)
		{
			PredictBlockHalfPel(residual, residualOffset, 8, src, srcOffset + this.ChromaBlockIndex(vector.dx, vector.dy, srcStride), srcStride, dst, dstOffset, dstStride, this.HalfPelPhase(vector.dx, vector.dy), rounding);
		}
		/// <summary>
		/// Phase 0 adds the residual straight onto the reference samples; other phases first
		/// interpolate into a 64-byte scratch block and then add the residual, and both paths clamp
		/// to 1..255.
		/// </summary>
		protected void PredictBlockHalfPel(short[] residual, int residualOffset, int residualStride, byte[] src, int srcOffset, int srcStride, byte[] dst, int dstOffset, int dstStride, int phase, int rounding)
		{
			int row, col, sum;
			int r = residualOffset;
			int d = dstOffset;
			if (phase == 0)
			{
				int s = srcOffset;
				for (row = 0; row < 8; row++)
				{
					for (col = 0; col < 8; col++)
					{
						sum = residual[r + col] + src[s + col];
						this.ClampIntByRef(ref sum, 1, 255);
						dst[d + col] = (byte)sum;
					}
					r += residualStride;
					s += srcStride;
					d += dstStride;
				}
				return;
			}
			byte[] predicted = new byte[64];
			// The scratch block uses stride 8, matching the p += 8 step below.
			PredictBlockOfSize(8, src, srcOffset, srcStride, predicted, 0, 8, phase, rounding);
			int p = 0;
			for (row = 0; row < 8; row++)
			{
				for (col = 0; col < 8; col++)
				{
					sum = residual[r + col] + predicted[p + col];
					this.ClampIntByRef(ref sum, 1, 255);
					dst[d + col] = (byte)sum;
				}
				r += residualStride;
				d += dstStride;
				p += 8;
			}
		}
		protected void ClearVectors(MediaCodec.MotionCore.MotionVector[] vectors)
		{
			int i;
			// Expects at least four vectors and calls Reset on each in place.
			for (i = 0; i < 4; i++)
			{
				vectors[i].Reset();
			}
		}
		private void ClearRows8(short[] values, int offset, int stride)
		{
			int row;
			for (row = 0; row < 8; row++)
			{
				Array.Clear(values, offset, 8);
				offset += stride;
			}
		}
		/// <summary>
		/// Clears six consecutive 64-short blocks, 384 shorts in all, row by row with stride 8.
		/// </summary>
		protected void ClearSixBlocks(short[] values)
		{
			int i;
			for (i = 0; i < 6; i++)
			{
				this.ClearRows8(values, i * 64, 8);
			}
		}
		protected void CopyRoundedVector(MediaCodec.MotionCore.MotionVector source, MediaCodec.MotionCore.MotionVector target)
		{
			target.dx = (short)this.HalveKeepingLowBit(source.dx);
			target.dy = (short)this.HalveKeepingLowBit(source.dy);
		}
		/// <summary>
		/// The four block vectors are summed per axis, and only the magnitude is rounded, so
		/// positive and negative sums round symmetrically before the sign is restored.
		/// </summary>
		protected void DeriveChromaVector(MediaCodec.MotionCore.MotionVector[] vectors, MediaCodec.MotionCore.MotionVector result)
		{
			int sumX = vectors[0].dx + vectors[1].dx + vectors[2].dx + vectors[3].dx;
			int sumY = vectors[0].dy + vectors[1].dy + vectors[2].dy + vectors[3].dy;
			int chromaX;
			int chromaY;
			int absX = this.Absolute(sumX);
			int absY = this.Absolute(sumY);
			// For absX = 37 this takes table entry 37 & 15 = 5 and adds (37 >> 4) * 2 = 4.
			chromaX = h263_cCbCrMvRound16[absX & 15] + (absX >> 4) * 2;
			chromaY = h263_cCbCrMvRound16[absY & 15] + (absY >> 4) * 2;
			result.dx = (short)(sumX >= 0 ? chromaX : -chromaX);
			result.dy = (short)(sumY >= 0 ? chromaY : -chromaY);
		}
		protected int ChromaBlockOffset(MediaCodec.MotionCore.MotionVector vector, int stride)
		{
			// Same split as ChromaBlockIndex; the odd half-pel bit is dropped here and must be
			// handled by the caller through the phase.
			return (vector.dy >> 1) * stride + (vector.dx >> 1);
		}
		protected static int ClipToByte(int value)
		{
			if (value < 0)
			{
				return 0;
			}
			if (value > 255)
			{
				return 255;
			}
			return value;
		}
		/// <summary>Table J.2: strength of the deblocking filter (Annex J) by QUANT.</summary>
		protected static int[] DeblockStrength = { 0, 1, 1, 2, 2, 3, 3, 4, 4, 4, 5, 5, 6, 6, 7, 7, 7, 8, 8, 8, 9, 9, 9, 10, 10, 10, 11, 11, 11, 12, 12, 12 };
		/// <summary>
		/// The Annex J filter on the 8 sample positions of one block edge: A B | C D across the edge, C at offset.
		/// </summary>
		protected void FilterEdge(byte[] plane, int offset, int across, int along, int strength)
		{
			// across is the step over the edge (1 for a vertical edge, the plane stride for a
			// horizontal one) and along the step between the 8 positions; two samples on each side
			// must exist.
			for (int i = 0; i < 8; i++, offset += along)
			{
				int a = plane[offset - 2 * across];
				int b = plane[offset - across];
				int c = plane[offset];
				int d = plane[offset + across];
				// Integer division truncates toward zero, so a sum of 30 gives 3 and -30 gives -3.
				int delta = (a - 4 * b + 4 * c - d) / 8;
				// Small differences pass unchanged, mid-sized ones fall back linearly toward zero,
				// and large ones of at least twice the strength are left alone; with strength 2,
				// delta 1 gives 1, delta 3 gives 1, and delta 5 gives 0.
				int d1 = Absolute(delta) >= 2 * strength ? 0 : Absolute(delta) >= strength ? (delta > 0 ? 2 * strength - delta : -2 * strength - delta) : delta;
				// The outer correction is bounded by half the inner one; with a = b = 10, c = d =
				// 20 and strength 4, delta is 3, d1 is 3, and d2 is clamp(-2, -1, 1) = -1, giving
				// 11, 13, 17, 19.
				int d2 = ClampIntoRange((a - d) / 4, -(Absolute(d1) >> 1), Absolute(d1) >> 1);
				plane[offset - 2 * across] = (byte)(a - d2);
				plane[offset - across] = (byte)ClipToByte(b + d1);
				plane[offset] = (byte)ClipToByte(c - d1);
				plane[offset + across] = (byte)(d + d2);
			}
		}
	}
}
