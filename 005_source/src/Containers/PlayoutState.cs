/*
 * Mutable per-stream playout record: last timestamp, buffer, cached RTP frame, and a filter flag
 * with its timestamp limit.
 */
using EvtaFen.Protocols.Streaming.Rtp;

namespace Containers
{
    internal sealed class PlayoutState
    {
        public uint MostRecentTimestamp;

        public PlayoutBuffer PlayoutBuffer;

        public RTPFrame CachedFrame;

        public bool FilterPackets;

        public uint FilterUntilTimestamp;
    }
}
