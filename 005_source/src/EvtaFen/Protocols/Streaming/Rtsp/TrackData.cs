using System;

namespace EvtaFen.Protocols.Streaming.Rtsp
{
    /// <summary>
    /// What has been received on a track, for its RTCP receiver reports.
    /// </summary>
    public class TrackData
    {
        /// <summary>
        /// Plain fields with no locking of their own. Whoever updates them coordinates with
        /// readers.
        /// </summary>
        public uint InterArrivalJitter;
        public uint OctetsReceived;
        public uint PacketReceived;
        public uint SyncSource;
        public uint HighestSequenceReceived;
        public uint LastSRTimestamp;
        public DateTime LastReceivedSR;
    }
}
