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
            if (Buffer.Count == 0)
                return null;
            var tosska = new List<RTPPacket>();
            var offset = Buffer.Offset;
            var prep = Buffer.Count;
            while (prep > 0)
            {
                int size;

                if (prep > MaxPacketSize)
                    size = MaxPacketSize;
                else
                    size = prep;
                var temp = new byte[size];

                System.Array.Copy(Buffer.Array, offset, temp, 0, size);

                prep -= size;
                offset += size;
                var timestampToAdd = (uint)size;

                var packet = new RTPPacket()
                {
                    DataPointer = temp,
                    SequenceNumber = seqNum++,
                    Timestamp = timestamp,
                    SSRC = SyncSource,
                    Marker = true,
                    PayloadType = PayloadType
                };
                tosska.Add(packet);

                timestamp += timestampToAdd;
            }
            return (tosska);
        }
    }
}
