namespace MediaCodec.MotionCore
{
    /// <summary>
    /// The picture layer of an H.263 stream: size, optional modes, type, quantiser and timing of the current
    /// picture, and how it divides into GOBs.
    /// </summary>
    internal sealed class PictureHeader
    {
        public int PicWidth;
        public int PicHeight;

        /// <summary>Optional modes: advanced INTRA (Annex I), advanced prediction (F), deblocking filter (J),
        /// modified quantisation (T); UMV 1 = Annex D of H.263 version 1, 2 = Annex D limited to the picture size's
        /// range (UUI '1'), 3 = unlimited (UUI '01').</summary>
        public int AdvIntra;
        public int AdvPred;
        public int DeblockFilter;
        public int ModQuant;
        public int UMV;

        public Model.PictureType picture_coding_type;
        public int PicQuant;
        public int pic_rounding_type;

        public int num_gobs_in_pic;
        public int num_MBrows_in_gob;
        public int GobNumber;

        /// <summary>Temporal reference and its step per coded picture, in picture clock ticks; PCF 1 for a custom
        /// picture clock (10-bit temporal reference).</summary>
        public int temporal_reference;
        public int temporal_reference_increment;
        public int PCF;

        public int ModuloBaseTimer;
        public int pic_time_increment;
    }
}
