using System;

namespace EvtaFen.Protocols.Streaming.Rtp
{
    /// <summary>
    /// Gives RTP packets their presentation times: relative to a sync timestamp (the first packet's, or the one
    /// RTP-Info names), and in wall-clock time once a sender report has tied the RTP clock to NTP time.
    /// </summary>
    public class PlayoutBuffer
    {
        readonly double clock;
        bool hasSyncTimestamp;
        uint syncTimestamp;
        RTCPSR senderReport;

        public PlayoutBuffer(double clock)
        {
            this.clock = clock;
        }

        public void Update(RTCPSR report)
        {
            senderReport = report;
        }

        public void ResetSyncTimestamp(uint timestamp)
        {
            syncTimestamp = timestamp;
            hasSyncTimestamp = true;
        }

        public void SetPresentationTime(RTPPacket packet)
        {
            if (!hasSyncTimestamp)
                ResetSyncTimestamp(packet.Timestamp);

            packet.RelativePresentationTime = TimeSpan.FromSeconds((int)(packet.Timestamp - syncTimestamp) / clock);
            packet.PresentationTime = senderReport == null
                ? packet.CreationTime
                : senderReport.NtpTime.ToDateTime().AddSeconds((int)(packet.Timestamp - senderReport.RTPTimestamp) / clock);
        }
    }
}
