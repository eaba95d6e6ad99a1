namespace EvtaFen.Protocols.Streaming.Rtp
{
    public class RTPPacket
    {
        public byte[] DataPointer;
        public uint SequenceNumber;
        public uint Timestamp;
        public uint SSRC;
        public bool Marker;
        public int PayloadType;

        public RTPPacket()
        {
        }
    }
}
