using System;

namespace EvtaFen.Protocols.Streaming.Rtp
{
    /// <summary>
    /// A 64-bit NTP timestamp: seconds since 1900 and the fraction of a second in 1/2^32.
    /// </summary>
    public class NtpTime
    {
        static readonly DateTime Epoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public uint Seconds;
        public uint Fraction;

        /// <summary>
        /// The middle 32 bits, as the LSR field of a report block carries them.
        /// </summary>
        public uint AsMiddle32
        {
            get { return Seconds << 16 | Fraction >> 16; }
        }

        public DateTime ToDateTime()
        {
            return Epoch.AddSeconds(Seconds + Fraction / 4294967296.0);
        }
    }

    /// <summary>
    /// A sender report (RFC 3550, 6.4.1): which NTP time an RTP timestamp stands for, and what was sent (report blocks are not read).
    /// </summary>
    public class RTCPSR : RTCPPacket
    {
        public uint SSRC;
        public NtpTime NtpTime = new NtpTime();
        public uint RTPTimestamp;
        public uint PacketCount;
        public uint OctetCount;

        public RTCPSR() : base(RTCPType.SR)
        {
        }

        internal override void ReadBody(byte[] b, int offset, int count, int end)
        {
            if (end - offset < 24)
                return;
            SSRC = RTPPacket.ReadUInt32(b, offset);
            NtpTime.Seconds = RTPPacket.ReadUInt32(b, offset + 4);
            NtpTime.Fraction = RTPPacket.ReadUInt32(b, offset + 8);
            RTPTimestamp = RTPPacket.ReadUInt32(b, offset + 12);
            PacketCount = RTPPacket.ReadUInt32(b, offset + 16);
            OctetCount = RTPPacket.ReadUInt32(b, offset + 20);
        }

        internal override byte[] WriteBody(out int count)
        {
            count = 0;
            byte[] b = new byte[24];
            RTPPacket.WriteUInt32(b, 0, SSRC);
            RTPPacket.WriteUInt32(b, 4, NtpTime.Seconds);
            RTPPacket.WriteUInt32(b, 8, NtpTime.Fraction);
            RTPPacket.WriteUInt32(b, 12, RTPTimestamp);
            RTPPacket.WriteUInt32(b, 16, PacketCount);
            RTPPacket.WriteUInt32(b, 20, OctetCount);
            return b;
        }
    }
}
