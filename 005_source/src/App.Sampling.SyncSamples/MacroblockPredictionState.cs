namespace App.Sampling.SyncSamples
{
    internal sealed class MacroblockPredictionState
    {
    }
}
