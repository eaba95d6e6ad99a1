namespace App.Sampling.SyncSamples
{
    /// <summary>
    /// One block of a macroblock for advanced INTRA coding (Annex I): where its left (A) and upper (C) neighbour
    /// blocks are (macroblock index, -1 if none, and block number), whether it may be predicted from, and its first
    /// column (dct_acA) and first row (dct_acC) of reconstructed coefficients.
    /// </summary>
    internal sealed class MacroblockPredictionState
    {
        public int predAmc = -1;
        public int predAb;
        public int predCmc = -1;
        public int predCb;
        public byte validPredIntra;
        public short[] dct_acA = new short[8];
        public short[] dct_acC = new short[8];
    }
}
