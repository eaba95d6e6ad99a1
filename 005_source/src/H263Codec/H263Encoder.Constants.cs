namespace H263Codec
{
    internal partial class H263Encoder
    {
        /// <summary>
        /// Macroblocks of border kept around each side of a reference picture (Picture.Allocate, H263Decoder).
        /// </summary>
        internal const int H263_NUM_EXT_MB = 1;
    }
}
