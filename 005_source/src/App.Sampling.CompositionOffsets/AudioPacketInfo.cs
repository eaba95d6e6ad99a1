namespace App.Sampling.CompositionOffsets
{
    /// <summary>
    /// QuickTime sound description version 1 (AudioSampleEntry.QtSoundDescV1); nothing fills it.
    /// </summary>
    internal sealed class AudioPacketInfo
    {
    }
}
