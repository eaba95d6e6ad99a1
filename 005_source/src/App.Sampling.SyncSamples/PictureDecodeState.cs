namespace App.Sampling.SyncSamples
{
    /// <summary>
    /// Where each GOB and macroblock of the last coded picture starts in the bitstream (in bits) and each
    /// macroblock's quantiser.
    /// </summary>
    internal sealed class PictureDecodeState
    {
        public uint[] GOBstartPos;
        public uint[] MBpos;
        public byte[] MBquant;

        public PictureDecodeState(int gobs, int macroblocks)
        {
            GOBstartPos = new uint[gobs];
            MBpos = new uint[macroblocks];
            MBquant = new byte[macroblocks];
        }
    }
}
