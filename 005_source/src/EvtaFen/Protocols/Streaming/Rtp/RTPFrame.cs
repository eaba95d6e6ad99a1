using System;
using System.Collections.Generic;

namespace EvtaFen.Protocols.Streaming.Rtp
{
    /// <summary>
    /// The RTP packets of one media frame (one RTP timestamp), kept in sequence order. The frame is complete when the
    /// packet with the marker bit is in and no sequence number before it is missing.
    /// </summary>
    public class RTPFrame
    {
        public delegate void FrameCompleteDelegation(object frame);

        public event FrameCompleteDelegation OnFrameComplete;

        public uint Timestamp;
        public uint LowestSequenceNumber;
        public bool IsPurgable;
        public DateTime PresentationTime;
        public TimeSpan RelativePresentationTime;

        /// <summary>
        /// Ordered by CompareSequence, so packets stay in order across a sequence number wrap.
        /// </summary>
        readonly SortedList<uint, RTPPacket> packets = new SortedList<uint, RTPPacket>(Comparer<uint>.Create(CompareSequence));
        readonly DateTime created = DateTime.Now;
        DateTime expiry = DateTime.MaxValue;
        byte[] customHeader;
        bool hasMarker;
        uint markerSequence;
        bool complete;

        public RTPFrame()
        {
        }

        /// <summary>
        /// 16-bit serial comparison: for 65535 and 0, a - b is 65535, which as short is -1, so
        /// 65535 sorts first. Valid while the numbers lie within 32768 of each other.
        /// </summary>
        private static int CompareSequence(uint a, uint b)
        {
            return unchecked((short)(a - b));
        }

        public virtual void AddPacket(RTPPacket p)
        {
            // Duplicates and packets arriving after completion are dropped.
            if (p == null || complete || packets.ContainsKey(p.SequenceNumber))
                return;

            // The first packet sets Timestamp; later packets' timestamps are not checked.
            if (packets.Count == 0 && !hasMarker)
            {
                Timestamp = p.Timestamp;
                LowestSequenceNumber = p.SequenceNumber;
            }

            packets.Add(p.SequenceNumber, p);
            if (CompareSequence(p.SequenceNumber, LowestSequenceNumber) < 0)
                LowestSequenceNumber = p.SequenceNumber;

            if (p.Marker)
            {
                hasMarker = true;
                markerSequence = p.SequenceNumber;
            }

            // Complete when the marker's index equals its distance from the lowest number. With
            // lowest 10 and marker 13, index 3 is reached only once 11 and 12 are in.
            if (hasMarker && packets.IndexOfKey(markerSequence) == unchecked((ushort)(markerSequence - LowestSequenceNumber)))
            {
                complete = true;
                // Raised at most once, synchronously inside AddPacket.
                if (OnFrameComplete != null)
                    OnFrameComplete(this);
            }
        }

        /// <summary>
        /// The payloads one after the other, after the custom header if one is set.
        /// </summary>
        public virtual byte[] GetAssembledFrame()
        {
            byte[] header = customHeader ?? new byte[0];
            byte[] b = new byte[header.Length + TotalPayloadSize];
            Array.Copy(header, b, header.Length);
            int offset = header.Length;
            foreach (RTPPacket p in packets.Values)
            {
                // Copies DataSize bytes from the start of each payload.
                Array.Copy(p.DataPointer, 0, b, offset, (int)p.DataSize);
                offset += (int)p.DataSize;
            }
            return b;
        }

        public bool FrameComplete
        {
            get { return complete; }
        }

        public bool IsExpired
        {
            get { return DateTime.Now >= expiry; }
        }

        /// <summary>
        /// The frame counts as expired once it is that old.
        /// </summary>
        public void SetExpiry(int milliseconds, int seconds = 0)
        {
            // Counted from creation, not from this call. Until it is called, expiry is
            // DateTime.MaxValue and the frame never expires.
            expiry = created.AddMilliseconds(milliseconds + seconds * 1000.0);
        }

        protected void SetCustomHeader(byte[] header)
        {
            customHeader = header;
        }

        protected byte[] GetCustomHeader()
        {
            return customHeader;
        }

        protected int PacketCount
        {
            get { return packets.Count; }
        }

        protected int TotalPayloadSize
        {
            get
            {
                int size = 0;
                foreach (RTPPacket p in packets.Values)
                    size += (int)p.DataSize;
                return size;
            }
        }

        /// <summary>
        /// Takes the packet with the lowest sequence number out of the frame.
        /// </summary>
        protected RTPPacket GetNextPacket()
        {
            // Null when empty. Taking packets out changes neither LowestSequenceNumber nor
            // FrameComplete.
            if (packets.Count == 0)
                return null;
            RTPPacket p = packets.Values[0];
            packets.RemoveAt(0);
            return p;
        }
    }
}
