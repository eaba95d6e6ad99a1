/*
 * Holds one interleaved chunk: its bytes, the channel byte it came on and its content type,
 * stamped with the local clock when it is built.
 */
using System;

namespace EvtaFen.Protocols.Streaming.Rtsp
{
    public class InterleaveSlice
    {
        public InterleaveSlice(byte[] SliceBuffer, byte Channel, InterleaveContentType SliceType)
        {
            // The array is kept by reference, not copied, so later writes to the caller's array
            // show through Buffer.
            this.Buffer = SliceBuffer;
            this.Channel = Channel;
            this.SliceType = SliceType;
            this.ArrivalTime = DateTime.Now;
        }

        private byte[] buffer;
        private byte channel;
        private InterleaveContentType sliceType;
        private DateTime arrivalTime;
        public byte[] Buffer { get { return (this.buffer); } set { this.buffer = value; } }
        public byte Channel { get { return (this.channel); } set { this.channel = value; } }
        public InterleaveContentType SliceType { get { return (this.sliceType); } set { this.sliceType = value; } }
        public DateTime ArrivalTime { get { return (this.arrivalTime); } set { this.arrivalTime = value; } }
    }
}
