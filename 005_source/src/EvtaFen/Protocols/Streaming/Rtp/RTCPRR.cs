/*
 * Builds the body of an outgoing receiver report: the reporter's SSRC, then one fixed 24-byte
 * block for each reported source. The block count is returned separately instead of being written
 * into the body.
 */
using System.Collections.Generic;

namespace EvtaFen.Protocols.Streaming.Rtp
{
    /// <summary>
    /// A receiver report (RFC 3550, 6.4.2): the receiver's SSRC and one report block per source it hears.
    /// </summary>
    public class RTCPRR : RTCPPacket
    {
        public uint SSRC;
        public List<RTCPReportBlock> ReportBlocks = new List<RTCPReportBlock>();

        public RTCPRR() : base(RTCPType.RR)
        {
        }

        public RTCPReportBlock AddReportBlock()
        {
            RTCPReportBlock block = new RTCPReportBlock();
            ReportBlocks.Add(block);
            return block;
        }

        internal override byte[] WriteBody(out int count)
        {
            count = ReportBlocks.Count;
            // Two blocks give 4 + 48 = 52 bytes.
            byte[] b = new byte[4 + 24 * count];
            RTPPacket.WriteUInt32(b, 0, SSRC);
            for (int i = 0; i < count; i++)
                ReportBlocks[i].Write(b, 4 + 24 * i);
            return b;
        }
    }

    /// <summary>
    /// What a receiver heard of one source (RFC 3550, 6.4.1).
    /// </summary>
    public class RTCPReportBlock
    {
        public uint SSRC;
        public byte FractionLost;
        public uint CumulativePacketLost;
        public uint ExtendedHighestSequenceNumberReceived;
        public uint InterArrivalJitter;
        /// <summary>
        /// This field holds the middle 32 bits of the last sender report's NTP time, the value
        /// NtpTime.AsMiddle32 gives.
        /// </summary>
        public uint LastSRTimestamp;
        public uint DelayLastSR;

        internal void Write(byte[] b, int offset)
        {
            RTPPacket.WriteUInt32(b, offset, SSRC);
            // The fraction lost fills the top byte and the cumulative loss the low 24 bits;
            // masking keeps a larger count out of the fraction byte. A fraction of 64 with 5
            // packets lost gives 0x40000005.
            RTPPacket.WriteUInt32(b, offset + 4, (uint)FractionLost << 24 | CumulativePacketLost & 0xffffff);
            RTPPacket.WriteUInt32(b, offset + 8, ExtendedHighestSequenceNumberReceived);
            RTPPacket.WriteUInt32(b, offset + 12, InterArrivalJitter);
            RTPPacket.WriteUInt32(b, offset + 16, LastSRTimestamp);
            RTPPacket.WriteUInt32(b, offset + 20, DelayLastSR);
        }
    }
}
