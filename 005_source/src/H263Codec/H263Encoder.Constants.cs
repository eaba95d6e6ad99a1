using App.Compression.Motion;
using H263Codec2;

namespace H263Codec
{
    internal partial class H263Encoder
    {
        /// <summary>
        /// Macroblocks of border kept around each side of a reference picture (Picture.Allocate, H263Decoder).
        /// </summary>
        internal const int H263_NUM_EXT_MB = 1;

        /// <summary>The stream being decoded and the bitstream of the picture at hand.</summary>
        internal VideoSequence VideoSeq;
        protected BitReader BitStream;

        /// <summary>1 for Sorenson H.263 (FLV): a 17-bit picture start code and its own escape of coefficients.</summary>
        protected int sorenson;

        /// <summary>What a step of the decoding comes to: done (as H263Decoder.H263_STATUS_OK), a coefficient reader
        /// done, an error.</summary>
        protected const int SuccessCode = 1;
        protected const int OkResult = 0;
        protected const int ErrorCode = -1;

        /// <summary>Picture clock: times are in ticks of 1/1.8 MHz; a picture of the standard 30000/1001 Hz clock
        /// lasts 1001 * 60 of them (clock divisor 60, conversion code 1).</summary>
        internal const int H263_PIC_TIME_INCR_RESOLUTION = 1800000;
        internal const int H263_DEFAULT_FRAME_INTERVAL = 60060;

        /// <summary>Sub-QCIF, QCIF, CIF, 4CIF and 16CIF (source format 1-5).</summary>
        internal static readonly int[] h263_pic_width = { 128, 176, 352, 704, 1408 };
        internal static readonly int[] h263_pic_height = { 96, 144, 288, 576, 1152 };

        /// <summary>15: the extended pixel aspect ratio code, also the mask of the samples past a multiple of 16 and
        /// of the code length in a VlcEntry.</summary>
        protected const int H263e_ASPECT_RATIO_EXTPAR = 15;

        /// <summary>Coefficient scans: none (left in the order read), zigzag; the advanced INTRA prediction modes
        /// (Annex I) are DC only (0, zigzag scan), vertical (1, alternate horizontal scan) and horizontal (2,
        /// alternate vertical scan).</summary>
        protected const int VlcSelectorA = -1;
        protected const int VlcSelectorB = 0;
        protected const int bDirectTrb = 1;

        /// <summary>Fill mode of reference picture resampling (Annex P) that repeats the edge samples.</summary>
        protected const int currentGob = 3;

        /// <summary>Table T.1: QUANT of the chrominance in modified quantisation mode (Annex T).</summary>
        protected static readonly int[] quantTable = {
            0, 1, 2, 3, 4, 5, 6, 6, 7, 8, 9, 9, 10, 10, 11, 11, 12, 12, 12, 13, 13, 13, 14, 14, 14, 14, 14, 15, 15, 15,
            15, 15 };

        /// <summary>Table T.2: the new QUANT for DQUANT '10' (row 0) and '11' (row 1) by the previous QUANT 1-31.</summary>
        protected static readonly int[,] DquantTable = {
            { 3, 1, 2, 3, 4, 5, 6, 7, 8, 9, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28 },
            { 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 24, 25, 26, 27, 28, 29, 30, 31, 31, 31, 26 } };

        /// <summary>Figures F.2-F.4: weights of the prediction with the block's own vector (A), with the vector of
        /// the block above or below (B) and of the block to the left or right (C) in overlapped motion
        /// compensation (Annex F); each position sums to 8.</summary>
        protected static readonly int[,] WeightTableA = {
            { 4, 5, 5, 5, 5, 5, 5, 4 }, { 5, 5, 5, 5, 5, 5, 5, 5 }, { 5, 5, 6, 6, 6, 6, 5, 5 }, { 5, 5, 6, 6, 6, 6, 5, 5 },
            { 5, 5, 6, 6, 6, 6, 5, 5 }, { 5, 5, 6, 6, 6, 6, 5, 5 }, { 5, 5, 5, 5, 5, 5, 5, 5 }, { 4, 5, 5, 5, 5, 5, 5, 4 } };
        protected static readonly int[,] WeightTableB = {
            { 2, 2, 2, 2, 2, 2, 2, 2 }, { 1, 1, 2, 2, 2, 2, 1, 1 }, { 1, 1, 1, 1, 1, 1, 1, 1 }, { 1, 1, 1, 1, 1, 1, 1, 1 },
            { 1, 1, 1, 1, 1, 1, 1, 1 }, { 1, 1, 1, 1, 1, 1, 1, 1 }, { 1, 1, 2, 2, 2, 2, 1, 1 }, { 2, 2, 2, 2, 2, 2, 2, 2 } };
        protected static readonly int[,] WeightTableC = {
            { 2, 1, 1, 1, 1, 1, 1, 2 }, { 2, 2, 1, 1, 1, 1, 2, 2 }, { 2, 2, 1, 1, 1, 1, 2, 2 }, { 2, 2, 1, 1, 1, 1, 2, 2 },
            { 2, 2, 1, 1, 1, 1, 2, 2 }, { 2, 2, 1, 1, 1, 1, 2, 2 }, { 2, 2, 1, 1, 1, 1, 2, 2 }, { 2, 1, 1, 1, 1, 1, 1, 2 } };
    }
}
