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
    }
}
