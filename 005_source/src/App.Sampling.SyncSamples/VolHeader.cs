namespace App.Sampling.SyncSamples
{
    /// <summary>
    /// Timing of the coded sequence: the time between two source pictures, in units of 1/TimeResolution s.
    /// </summary>
    internal sealed class VolHeader
    {
        public int fixed_pic_time_increment;
    }
}
