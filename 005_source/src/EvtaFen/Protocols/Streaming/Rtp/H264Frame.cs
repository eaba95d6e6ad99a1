/*
 * Reassembles H.264 frames from RTP packets into a byte stream with a 0,0,1 start code before each
 * NAL unit. AddPacket splits aggregation packets (type 24) into start-code-separated units before
 * handing them to the base frame. CopyData later drains packets one NAL unit at a time and
 * rebuilds fragmented units (type 28) from their fragment headers. GetAssembledFrame repeats
 * CopyData until a call completes no unit or the packets run out.
 */
using System;
using System.IO;

namespace EvtaFen.Protocols.Streaming.Rtp
{
    public class H264Frame : RTPFrame
    {
        /// <summary>
        /// When set, the first packet of an empty frame that carries the marker has its timestamp
        /// reduced by one.
        /// </summary>
        public bool HasDuplicateMarkers;

       
        public H264Frame()
            : base()
        {
            SetCustomHeader(new byte[] { 0, 0, 1 });
            HasDuplicateMarkers = true;
        }

        public override void AddPacket(RTPPacket p)
        {
            if (p == null)
            {
                base.AddPacket(p);
                return;
            }

            // The low five bits of the first payload byte give the NAL unit type.
            byte nal_unit_type = (byte) (p.DataPointer[0] & 0x1F);//31

            if (PacketCount == 0 && p.Marker == true && HasDuplicateMarkers)
                p.Timestamp -= 1;

            switch (nal_unit_type)
            {
                case 24:
                    {
                        uint j = 1;
                        byte[] data;

                        // The size allows the payload plus one start code per possible unit; each
                        // unit takes at least two length bytes, so at most DataSize/2+1 units fit.
                        data = new byte[p.DataSize + (p.DataSize / 2 + 1) * GetCustomHeader().Length];
                        uint offset = 0;
                        uint off;
                        off = 0;
                        byte[] r;
                        r = p.DataPointer;
                        // After the one-byte header, each unit is a 16-bit big-endian size
                        // followed by that many bytes; for example, bytes 0x00 0x05 give s = 5.
                        while (j + 3 < p.DataSize)
                        {
                            ushort s = (ushort)(r[j++] << 8);
                            s = (ushort)(s | r[j++]);

                            // The first unit gets no start code here because CopyData writes one
                            // before the packet's data.
                            if (offset != 0 && GetCustomHeader() != null)
                            {
                                byte[] ch = GetCustomHeader();
                                System.Array.Copy(ch, 0, data, (int)off, ch.Length);
                                off += (uint)ch.Length;
                            }

                            System.Array.Copy(r, (int)j, data, (int)off, s);
                            j += s;
                            off += s;
                            offset++;
                        }
                        // A packet yielding no unit is not added to the frame.
                        if (off == 0)
                            break;

                        Array.Resize(ref data, (int)off);
                        p.DataPointer = data;
                        base.AddPacket(p);
                        break;
                    }
                default:
                    {
                        base.AddPacket(p);
                        break;
                    }
            }
        }
        public override byte[] GetAssembledFrame()
        {
            
            int count = 0;
            // Three extra bytes per packet leave room for one start code per packet.
            byte[] b =   new byte[TotalPayloadSize + PacketCount * 3];
            // Each CopyData call appends one NAL unit and returns the new end; an unchanged offset
            // means no unit was completed, which ends the loop.
            while (PacketCount > 0)
            {
                int bytesCopied = CopyData(ref b, null, count);
                if (bytesCopied == count)
                    break;
                count = bytesCopied;
            }
            // When no unit was completed, the result is null rather than an empty array.
            if (count == 0)
            {
                b = null;
                return null;
            }

            Array.Resize(ref b,count);
            return b;
        }

        public  int GetAssembledFrame(ref byte[] Buffer, int offset)
        {
            // Copies a single NAL unit and returns offset unchanged if the packets ran out before
            // the unit ended.
            return CopyData(ref Buffer, null, offset);
        }

        public int GetAssembledFrame(System.IO.Stream stream)
        {
            byte[] b = null;
            int n = 0;
            // This is the same loop as above, but a null buffer makes CopyData write to the
            // stream, and n counts the bytes of completed units.
            while (PacketCount > 0)
            {
                int bytesCopied = CopyData(ref b, stream,n);
                if (bytesCopied == n)
                    break;
                n = bytesCopied;
            }
            return n;
        }
        private int CopyData(ref byte[] Buffer, System.IO.Stream stream,int offset)
        {
            int offset1 = offset;
            bool completed = false;

            if (GetCustomHeader() != null)
            {
                byte[] ch = GetCustomHeader();
                if (Buffer == null)
                    stream.Write(ch, 0, ch.Length);
                else
                System.Array.Copy(ch, 0, Buffer, offset1, ch.Length);

                offset1 = offset1 + ch.Length;
            }

            // s records that a start fragment was seen in this call, so later fragments skip both
            // leading bytes (o = 2) and append directly to the unit.
            bool s = false;
            int o = 0;
            while (PacketCount > 0 && completed == false)
            {
                RTPPacket p;
                p = GetNextPacket();
                o = 0;

                byte nal_unit_type = (byte)(p.DataPointer[0] & 0x1F);

                byte nAVC_nal_unit_type;
                nAVC_nal_unit_type = nal_unit_type;

                switch (nAVC_nal_unit_type)
                {
                    case 28:
                        {
                            
                            bool bStart;
                            bool bEnd;

                            // Bits 7 and 6 of the fragment header mark the first and last
                            // fragment.
                            bStart = ((p.DataPointer[1] >> 7 & 0x1) == 1);
                            bEnd = ((p.DataPointer[1] >> 6 & 0x1) == 1);

                            if (bStart == true)
                            {
                                s = true;
                                // Rebuilds the real NAL header in byte 1 from the indicator's top
                                // three bits and the fragment header's type bits, then skips byte
                                // 0; for example, 0x7C and 0x85 give 0x60 + 5 = 0x65.
                                p.DataPointer[1] = (byte)(((p.DataPointer[0] & 224) + (p.DataPointer[1] & 31)));
                                o = 1;
                            }
                            else if (s == false)
                            {
                                // A fragment seen without its start fragment in this call gets the
                                // same rebuilt header, so its data still begins with a NAL header.
                                p.DataPointer[1] = (byte)(((p.DataPointer[0] & 224) + (p.DataPointer[1] & 31)));
                                o = 1;
                            }
                            else
                                o = 2;

                            if (bEnd == true)
                                completed = true;
                            break;
                        }
                    default:
                        {
                            // Any other packet is a whole unit, so a single packet completes the
                            // call.
                            completed = true;
                            break;
                        }
                }

                if (Buffer == null)
                    stream.Write(p.DataPointer, o, (int)p.DataSize - o);
                else
                    System.Array.Copy(p.DataPointer, o, Buffer, offset1, (int)p.DataSize-o);

                offset1 = offset1 + ((int)p.DataSize - o);
                p = null;
            }

            // Only a completed unit advances the offset; otherwise the caller sees the old offset
            // and stops.
            if (completed)
                return offset1;
            return offset;
        }
    }
}
