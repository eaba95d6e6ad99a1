using System;
using System.Collections.Generic;

namespace EvtaFen.Protocols.Streaming.Rtp
{
    /// <summary>
    /// RTCP packet types (RFC 3550, 12.1).
    /// </summary>
    public enum RTCPType
    {
        SR = 200,
        RR = 201,
        SDES = 202,
        BYE = 203,
        APP = 204
    }

    /// <summary>
    /// One RTCP packet: the common header (RFC 3550, 6.4.1); a type not read further keeps its body in Data.
    /// </summary>
    public class RTCPPacket
    {
        public RTCPType PacketType;
        public byte[] Data = new byte[0];
        private int headerCount;

        public RTCPPacket(RTCPType type)
        {
            PacketType = type;
        }

        /// <summary>
        /// count is the five-bit count field of the header; the body runs from offset up to end,
        /// header excluded.
        /// </summary>
        internal virtual void ReadBody(byte[] b, int offset, int count, int end)
        {
            headerCount = count;
            Data = new byte[end - offset];
            Array.Copy(b, offset, Data, 0, Data.Length);
        }

        internal virtual byte[] WriteBody(out int count)
        {
            count = headerCount;
            return Data;
        }

        public byte[] ToByteArray()
        {
            int count;
            byte[] body = WriteBody(out count);
            byte[] b = new byte[4 + body.Length];
            // 0x80 sets version 2 with no padding; & binds tighter than |, so only count is masked
            // to five bits.
            b[0] = (byte)(0x80 | count & 0x1f);
            b[1] = (byte)PacketType;
            // The length field is the packet size in 32-bit words minus one: 28 bytes give 6. Body
            // lengths must be multiples of 4, since the division drops any remainder.
            b[2] = (byte)((b.Length / 4 - 1) >> 8);
            b[3] = (byte)(b.Length / 4 - 1);
            Array.Copy(body, 0, b, 4, body.Length);
            return b;
        }
    }

    /// <summary>
    /// The RTCP packets of one datagram or interleaved frame, one after the other (RFC 3550, 6.1).
    /// </summary>
    public class RTCPCompoundPacket
    {
        public List<RTCPPacket> Packets = new List<RTCPPacket>();

        public RTCPCompoundPacket()
        {
        }

        /// <summary>
        /// Reads the packets from position on; position ends after the last whole packet.
        /// </summary>
        public bool ParseData(byte[] buffer, ref uint position)
        {
            // Each pass needs a whole four-byte common header.
            while (position + 4 <= buffer.Length)
            {
                int offset = (int)position;
                // The top two bits are the version and must be 2.
                if (buffer[offset] >> 6 != 2)
                    return false;

                // Length 6 means (6 + 1) * 4 = 28 bytes, header included.
                int end = offset + 4 * ((buffer[offset + 2] << 8 | buffer[offset + 3]) + 1);
                // Packets read before the bad one stay in Packets, and position points at the bad
                // one.
                if (end > buffer.Length)
                    return false;

                RTCPType type = (RTCPType)buffer[offset + 1];
                // Only SR gets its own class; every other type keeps its raw body.
                RTCPPacket packet = type == RTCPType.SR ? new RTCPSR() : new RTCPPacket(type);
                packet.ReadBody(buffer, offset + 4, buffer[offset] & 0x1f, end);
                Packets.Add(packet);
                position = (uint)end;
            }
            // Also true when fewer than four bytes are left; those stay unread.
            return true;
        }

        public void AddPacket(RTCPPacket packet)
        {
            Packets.Add(packet);
        }

        public byte[] ToByteArray()
        {
            List<byte> b = new List<byte>();
            foreach (RTCPPacket packet in Packets)
                b.AddRange(packet.ToByteArray());
            return b.ToArray();
        }
    }
}
