namespace H263Codec2
{
    internal sealed partial class Picture
    {
        /// <summary>The planes under the decoder's names.</summary>
        public byte[] PY { get { return PlaneY; } }
        public byte[] PCb { get { return PlaneCb; } }
        public byte[] PCr { get { return PlaneCr; } }

        /// <summary>Where the picture itself starts in each plane, past the border (the decoder's names).</summary>
        public int IpY { get { return PredOffsetY; } }
        /// <summary>
        /// Cb and Cr share one layout, so after Allocate these offsets are equal.
        /// </summary>
        public int IpCb { get { return PredOffsetCb; } }
        public int IpCr { get { return PredOffsetCr; } }
    }
}
