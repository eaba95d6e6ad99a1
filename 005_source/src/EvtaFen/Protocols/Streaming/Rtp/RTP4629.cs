using System;

namespace EvtaFen.Protocols.Streaming.Rtp
{
    /// <summary>
    /// An H.263+ packet (RFC 4629, 5.1): the payload header (P, V, PLEN) taken off, and the two zero bytes of the
    /// picture or GOB start code that P stands for put back.
    /// </summary>
    public class RTP4629 : RTPPacket
    {
        public RTP4629(RTPPacket packet)
        {
            SequenceNumber = packet.SequenceNumber;
            Timestamp = packet.Timestamp;
            SSRC = packet.SSRC;
            Marker = packet.Marker;
            PayloadType = packet.PayloadType;
            CreationTime = packet.CreationTime;

            byte[] d = packet.DataPointer;
            bool startCode = (d[0] & 0x04) != 0;
            int skip = 2 + ((d[0] & 0x02) != 0 ? 1 : 0) + ((d[0] & 0x01) << 5 | d[1] >> 3);
            int prefix = startCode ? 2 : 0;

            DataPointer = new byte[prefix + Math.Max(0, d.Length - skip)];
            Array.Copy(d, skip, DataPointer, prefix, DataPointer.Length - prefix);
        }
    }
}
