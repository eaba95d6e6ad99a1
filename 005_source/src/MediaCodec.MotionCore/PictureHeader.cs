namespace MediaCodec.MotionCore
{
    /// <summary>
    /// The picture layer of an H.263 stream: size, optional modes, type, quantiser and timing of the current
    /// picture, and how it divides into GOBs.
    /// </summary>
    internal sealed class PictureHeader
    {
        /// <summary>
        /// The class holds plain public fields with no checks; whoever writes a field owns its
        /// range and keeps related fields in step.
        /// </summary>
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

        /// <summary>
        /// GOB layout of the picture: how many GOBs, how many macroblock rows each GOB holds, and
        /// which GOB is current.
        /// </summary>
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

        /// <summary>The decoder's view of the header: the optional modes of OPPTYPE (oppmodes) and MPPTYPE/PTYPE
        /// (Modes), the source format, the size and its macroblocks and GOBs, and the other fields of the picture and
        /// GOB layers as read (5.1, 5.2).</summary>
        public H263Codec2.H263Options oppmodes = new H263Codec2.H263Options();
        public H263Codec2.H263ModeFlags Modes = new H263Codec2.H263ModeFlags();
        public H263Codec2.PictureParams Format = new H263Codec2.PictureParams();
        public int width;
        public int Height;
        public int MacroBlockPerRow;
        public int MacroBlockPerCol;
        public int RowsPerGOB;
        public int plusptype;
        public int ufep;
        public int rtype;
        public uint sorenson_format;
        public int CPM;
        public int PSBI;
        public int GSBI;
        public int GFID;
        public int DbQuant;
        public int prev_temporal_reference;
        public int temporal_reference_B;
        public int prev_PCF;
        public int ClockConversionCode;
        public int ClockDivisor;
        public int prev_clock_conversion_code;
        public int prev_clock_divisor;
        public int split_screen_indicator;
        public int DocumentCameraIndicator;
        public int FullPictureFreezeRelease;
        public int unlimited_UMV;
        public int sliceSubmodes;
        public int RPSflags;
        public int pred_temp_ref;
        public int EnhancementLayerNumber;
        public int ref_layer_num;

        /// <summary>Reference picture resampling (Annex P): warping parameters, their accuracy (wda), the fill mode
        /// and colour, and whether the reference is resampled for a change of size alone.</summary>
        public MotionVector[] warpParams = { new MotionVector(), new MotionVector(), new MotionVector(), new MotionVector() };
        public int wda;
        public int FillMode;
        /// <summary>
        /// Three entries, one per colour component of the fill colour.
        /// </summary>
        public int[] FillColor = new int[3];
        public int ImplicitResample;
    }
}
