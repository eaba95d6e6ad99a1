using H263Codec2;

namespace H263Codec
{
    /// <summary>
    /// Reference picture resampling by a factor of two each way (Annex P.5), and the pictures of the scalability
    /// modes (Annex O). The MBTYPE codes of B, EI and EP pictures (CoefTableA-D, read by ReadShortMbType,
    /// ReadIntraMbType and ReadInterMbType) were not at hand to be written: these tables are left empty, and B and
    /// EP pictures are reported as not decoded (see the README).
    /// </summary>
    internal partial class H263Encoder
    {
        protected static readonly VlcEntry[] CoefTableA = VlcEntry.CreateEntries(0);
        protected static readonly VlcEntry[] CoefTableB = VlcEntry.CreateEntries(0);
        protected static readonly VlcEntry[] CoefTableC = VlcEntry.CreateEntries(0);
        protected static readonly VlcEntry[] CoefTableD = VlcEntry.CreateEntries(0);

        /// <summary>
        /// Halves a plane of <paramref name="size"/> each way: each sample the mean of four,
        /// (a + b + c + d + 1 + rounding) / 4 (Annex P.5.2).
        /// </summary>
        private void DownsamplePlane(byte[] src, int srcOffset, int srcStride, Dimensions size, byte[] dst, int dstOffset, int dstStride, int rounding)
        {
            for (int row = 0; row < size.height >> 1; row++)
            {
                int s = srcOffset + 2 * row * srcStride;
                int d = dstOffset + row * dstStride;
                for (int column = 0; column < size.width >> 1; column++, s += 2)
                {
                    dst[d + column] = (byte)((src[s] + src[s + 1] + src[s + srcStride] + src[s + srcStride + 1] + 1 + rounding) >> 2);
                }
            }
        }

        /// <summary>
        /// Doubles a plane of <paramref name="size"/> each way (Annex P.5.1): each new sample (9 a + 3 b + 3 c + d +
        /// 7 + rounding) / 16 of the nearest one and its neighbours across and along; past the edge of the plane the
        /// edge sample (fill -1) or the fill colour.
        /// </summary>
        private void UpsamplePlane(byte[] src, int srcOffset, int srcStride, Dimensions size, byte[] dst, int dstOffset, int dstStride, int rounding, int fill)
        {
            for (int row = 0; row < 2 * size.height; row++)
            {
                int y = row >> 1;
                int y2 = (row & 1) != 0 ? y + 1 : y - 1;
                for (int column = 0; column < 2 * size.width; column++)
                {
                    int x = column >> 1;
                    int x2 = (column & 1) != 0 ? x + 1 : x - 1;
                    int a = SampleOrFill(src, srcOffset, srcStride, size, x, y, fill);
                    int b = SampleOrFill(src, srcOffset, srcStride, size, x2, y, fill);
                    int c = SampleOrFill(src, srcOffset, srcStride, size, x, y2, fill);
                    int d = SampleOrFill(src, srcOffset, srcStride, size, x2, y2, fill);
                    dst[dstOffset + row * dstStride + column] = (byte)((9 * a + 3 * b + 3 * c + d + 7 + rounding) >> 4);
                }
            }
        }

        private int SampleOrFill(byte[] src, int srcOffset, int srcStride, Dimensions size, int x, int y, int fill)
        {
            if (x < 0 || y < 0 || x >= size.width || y >= size.height)
            {
                if (fill >= 0)
                {
                    return fill;
                }
                x = ClampIntoRange(x, 0, size.width - 1);
                y = ClampIntoRange(y, 0, size.height - 1);
            }
            return src[srcOffset + y * srcStride + x];
        }

        /// <summary>A B picture (Annex O): not decoded, its MBTYPE codes being missing (see above).</summary>
        private int DecodeBidirectionalPicture(FrameSet layer, Picture reference)
        {
            ReportError("B pictures (Annex O) are not decoded");
            return ErrorCode;
        }

        /// <summary>An EP picture (Annex O): not decoded, its MBTYPE codes being missing (see above).</summary>
        private int DecodeEnhancementPicture(FrameSet layer, Picture reference)
        {
            ReportError("EP pictures (Annex O) are not decoded");
            return ErrorCode;
        }
    }
}
