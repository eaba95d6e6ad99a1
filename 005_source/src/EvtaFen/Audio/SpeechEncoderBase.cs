/*
 * Splits an encoded buffer into RTP packets no larger than MaxPacketSize, keeping the sequence
 * number and timestamp running across calls on one instance. Both counters start from random
 * non-negative values picked at construction.
 */
using System;
using System.Collections.Generic;
using EvtaFen.Protocols.Streaming.Rtp;

namespace EvtaFen.Audio
{
    public class SpeechEncoderBase
    {
        public int MaxPacketSize = 1400;
        public int PayloadType = 8;

        public uint SyncSource;
        private uint seqNum;
        private uint timestamp;

        public SpeechEncoderBase()
        {
            var rnd = new Random((int)DateTime.Now.Ticks);
            seqNum = (uint)rnd.Next();
            timestamp = (uint)rnd.Next();
        }

        protected IEnumerable<RTPPacket> CreatePCMPackets(ArraySegment<byte> Buffer, int frequency)
        {
            // Empty input returns null, not an empty list.
            if (Buffer.Count == 0)
                return null;
            var packets = new List<RTPPacket>();
            var offset = Buffer.Offset;
            var remaining = Buffer.Count;
            while (remaining > 0)
            {
                int size;

                // With the default limit of 1400, a 3000-byte buffer becomes packets of 1400, 1400
                // and 200 bytes, each copied into its own array.
                if (remaining > MaxPacketSize)
                    size = MaxPacketSize;
                else
                    size = remaining;
                var temp = new byte[size];

                System.Array.Copy(Buffer.Array, offset, temp, 0, size);

                remaining -= size;
                offset += size;

                var packet = new RTPPacket()
                {
                    DataPointer = temp,
                    SequenceNumber = seqNum++,
                    Timestamp = timestamp,
                    SSRC = SyncSource,
                    Marker = true,
                    PayloadType = PayloadType
                };
                packets.Add(packet);

                // The timestamp advances by payload bytes, so those packets carry T, T+1400 and
                // T+2800, and the next call starts at T+3000.
                timestamp += (uint)size;
            }
            return (packets);
        }
    }
}
