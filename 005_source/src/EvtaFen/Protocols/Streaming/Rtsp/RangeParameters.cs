using System;

namespace EvtaFen.Protocols.Streaming.Rtsp
{
    /// <summary>
    /// Now: play on from where the stream stands; Interval: from FromTime to ToTime (ToTime not after FromTime: to the end).
    /// </summary>
    public enum RangeDefinition
    {
        Now,
        Interval
    }

    /// <summary>
    /// The npt range a PLAY asks for.
    /// </summary>
    public class RangeParameters
    {
        /// <summary>
        /// FromTime and ToTime are read only when RangeType is Interval. CreatePlay sends them as
        /// npt seconds.
        /// </summary>
        public TimeSpan FromTime;
        public TimeSpan ToTime;
        public RangeDefinition RangeType;
    }
}
