namespace H263Codec2
{
    /// <summary>
    /// The state of an H.263 decoder across pictures: the picture header being decoded, the pictures (c current,
    /// r reference, n and b the B/PB pictures, a the resampled reference, v the one to show), the macroblocks, the
    /// advanced INTRA predictors, the GOB rows that started a segment, the enhancement layers (Annex O) and the
    /// picture clock (in 1/1.8 MHz ticks).
    /// </summary>
    internal sealed class VideoSequence
    {
        internal sealed class Statistics
        {
            public int nMB_NOTCODED;
        }

        public MediaCodec.MotionCore.PictureHeader VideoPicture = new MediaCodec.MotionCore.PictureHeader();

        public Picture aFrame;
        public Picture bFrame;
        public Picture cFrame;
        public Picture nFrame;
        public Picture rFrame;
        public Picture vFrame;
        public Picture refFrame;

        public Macroblock[] MBinfo;
        public MediaCodec.MotionCore.MotionVector[] Bmv;
        public BlockData IntraPredBuff = new BlockData();
        public byte[] GOBboundary;
        public int num_of_MBs;
        public Statistics Statistic = new Statistics();

        /// <summary>Enhancement layers 2..15 (Annex O) and, per layer 1..15, its options, format, reference layer and
        /// last picture type.</summary>
        public FrameSet[] enhLayers = new FrameSet[14];
        public H263Options[] oppmodes = new H263Options[15];
        public PictureParams[] format = new PictureParams[15];
        public int[] ref_layer_num = new int[15];
        public int[] ref_layer_num_b = new int[15];
        public Model.PictureType[] prev_pic_type = new Model.PictureType[15];

        /// <summary>Reference picture resampling (Annex P) last applied.</summary>
        public MediaCodec.MotionCore.MotionVector[] warpParams = new MediaCodec.MotionCore.MotionVector[4];
        public int fillMode;
        public int[] fillColor = new int[3];

        public int PicIndex;
        public int Ppics_to_show;
        public int Bpics_to_show;
        public int picture_time_increment_resolution;
        public long pic_time;
        public long pic_time_pb;
        public long prevP_pic_time;
        public long ref_pic_time;
        public long nTime;
        public long rTime;
        public int prevP_temporal_reference;
        public int ref_temporal_reference;
        public int TRB;
        public int TRD;

        public VideoSequence(int width, int height)
        {
            aFrame = new Picture(width, height);
            bFrame = new Picture(width, height);
            cFrame = new Picture(width, height);
            nFrame = new Picture(width, height);
            rFrame = new Picture(width, height);
            VideoPicture.MacroBlockPerRow = cFrame.MbPerRow;
            VideoPicture.MacroBlockPerCol = cFrame.MbPerCol;
            GOBboundary = new byte[cFrame.MbPerCol];
            for (int i = 0; i < 15; i++)
            {
                oppmodes[i] = new H263Options();
                format[i] = new PictureParams();
            }
            for (int i = 0; i < 4; i++)
            {
                warpParams[i] = new MediaCodec.MotionCore.MotionVector();
            }
        }
    }
}
