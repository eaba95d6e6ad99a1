namespace Model
{
    /// <summary>
    /// The set-up of an H.263 encoder: picture size, optional modes, quantisers, rate control, motion search and the
    /// bitstream buffer (H263Encoder.SetDefaults gives the default of each).
    /// </summary>
    internal sealed class EncoderParams
    {
        public int Width;
        public int Height;
        public int advIntra;
        public int advPred;
        public int deblockFilt;
        public int modQuant;
        public int UMV;
        public int BitRate;
        public long framerate;
        public int RateControl;
        public int FrameSkip;
        public int GOBheaders;
        public int IPicdist;
        public int PPicdist;
        public int quantIPic;
        public int quantPPic;
        public int quantBPic;
        public int MEaccuracy;
        public int MEalgorithm;
        public int PPicsearchWidth;
        public int PPicsearchHeight;
        public int SceneChangeThreshold;
        public int TimeIncrement;
        public int TimeResolution;
        public int PAR_width;
        public int PAR_height;
        public int calcPSNR;
        public int bsBuffSize;
        public byte[] bsBuffer;

        /// <summary>What the decoder (H263Codec.H263Decoder) learns of the stream: the picture it was handed last,
        /// flags (4: pictures come out one late, as B pictures need), the kind of stream (9: Sorenson/FLV), aspect
        /// ratio, duration and the rest of the stream description.</summary>
        public H263Codec2.PictureData m_pData;
        public int lFlags;
        public int stream_type;
        public int stream_subtype;
        public int streamPID;
        public int aspect_ratio_width;
        public int aspect_ratio_height;
        public int interlace_type;
        public long duration;
    }
}
