using System;

namespace EvtaFen.Protocols.Streaming.Rtp
{
    /// <summary>
    /// An RTP packet (RFC 3550, 5.1): the fixed header and the payload in DataPointer.
    /// </summary>
    public class RTPPacket
    {
        public byte[] DataPointer;
        public uint SequenceNumber;
        public uint Timestamp;
        public uint SSRC;
        public bool Marker;
        public int PayloadType;

        public DateTime CreationTime = DateTime.Now;
        public DateTime PresentationTime;
        public TimeSpan RelativePresentationTime;

        public RTPPacket()
        {
        }

        /// <summary>
        /// Reads the header of a received packet; the payload, without CSRCs, extension and padding, goes to DataPointer.
        /// </summary>
        public RTPPacket(byte[] buffer)
        {
            int csrcCount = buffer[0] & 0x0f;
            Marker = (buffer[1] & 0x80) != 0;
            PayloadType = buffer[1] & 0x7f;
            SequenceNumber = (uint)(buffer[2] << 8 | buffer[3]);
            Timestamp = ReadUInt32(buffer, 4);
            SSRC = ReadUInt32(buffer, 8);

            int offset = 12 + csrcCount * 4;
            if ((buffer[0] & 0x10) != 0)
                offset += 4 + 4 * (buffer[offset + 2] << 8 | buffer[offset + 3]);

            int end = buffer.Length;
            if ((buffer[0] & 0x20) != 0)
                end -= buffer[end - 1];

            DataPointer = new byte[Math.Max(0, end - offset)];
            Array.Copy(buffer, offset, DataPointer, 0, DataPointer.Length);
        }

        /// <summary>
        /// Bytes of the payload.
        /// </summary>
        public uint DataSize
        {
            get { return DataPointer == null ? 0 : (uint)DataPointer.Length; }
        }

        /// <summary>
        /// The packet as it is sent: version 2, no CSRCs, no extension, then the payload.
        /// </summary>
        public byte[] ToByteArray()
        {
            byte[] b = new byte[12 + DataSize];
            b[0] = 0x80;
            b[1] = (byte)((Marker ? 0x80 : 0) | (PayloadType & 0x7f));
            b[2] = (byte)(SequenceNumber >> 8);
            b[3] = (byte)SequenceNumber;
            WriteUInt32(b, 4, Timestamp);
            WriteUInt32(b, 8, SSRC);
            if (DataPointer != null)
                Array.Copy(DataPointer, 0, b, 12, DataPointer.Length);
            return b;
        }

        internal static uint ReadUInt32(byte[] b, int offset)
        {
            return (uint)(b[offset] << 24 | b[offset + 1] << 16 | b[offset + 2] << 8 | b[offset + 3]);
        }

        internal static void WriteUInt32(byte[] b, int offset, uint value)
        {
            b[offset] = (byte)(value >> 24);
            b[offset + 1] = (byte)(value >> 16);
            b[offset + 2] = (byte)(value >> 8);
            b[offset + 3] = (byte)value;
        }
    }
}
