// Stand-in of the camera (a device): the media its VNP side sends, built here rather than filmed. A 320 x 240 grey
// picture as H.264 (SPS, PPS and an IDR picture of I_16x16 macroblocks with no residual each GOP, then P pictures that
// skip every macroblock), as MPEG-4 Visual (VO, VOL and I-VOP each GOP, then P-VOPs whose macroblocks are all not
// coded) or as MJPEG (a baseline grey-scale JPEG of DC-only blocks), and a 440 Hz tone as G.711 µ-law or A-law.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Camera
{
    static class VnpFrames
    {
        public const int Width = 320, Height = 240, Gop = 10;
        public const int H264 = 7, Mpeg4 = 3, Mjpeg = 2, G711MuLaw = 17, G711ALaw = 16;     // the VNP codec numbers (CodecType)
        const int Macroblocks = Width / 16 * Height / 16;

        // The frame at index (0 = the GOP's first) of a GOP.
        public static byte[] Video(int codec, int index)
        {
            if (codec == H264 && index == 0)
                return Nal(0x67, Sps()).Concat(Nal(0x68, Pps())).Concat(Nal(0x65, IdrSlice())).ToArray();
            if (codec == H264)
                return Nal(0x41, new Bits().Ue(0).Ue(5).Ue(0).Put(index % 16, 4).Put(0, 3).Ue(0).Ue(1).Ue(Macroblocks).Trailing());
            if (codec == Mpeg4 && index == 0)
                return new byte[] { 0, 0, 1, 0x00, 0, 0, 1, 0x20 }.Concat(Vol()).Concat(Vop(0, index)).ToArray();
            if (codec == Mpeg4)
                return Vop(1, index);
            return Jpeg();
        }

        static byte[] Nal(int header, byte[] rbsp)
        {
            return new byte[] { 0, 0, 0, 1, (byte)header }.Concat(rbsp).ToArray();
        }

        // baseline profile, level 3.0, frame_num 4 bits, pic_order_cnt_type 2, one reference frame, frames only
        static byte[] Sps()
        {
            return new Bits().Put(66, 8).Put(0, 8).Put(30, 8).Ue(0).Ue(0).Ue(2).Ue(1).Put(0, 1)
                .Ue(Width / 16 - 1).Ue(Height / 16 - 1).Put(1, 1).Put(1, 1).Put(0, 1).Put(0, 1).Trailing();
        }

        // CAVLC, one slice group, one reference, QP 26, deblocking control present
        static byte[] Pps()
        {
            return new Bits().Ue(0).Ue(0).Put(0, 2).Ue(0).Ue(0).Ue(0).Put(0, 3).Ue(0).Ue(0).Ue(0).Put(1, 1).Put(0, 2).Trailing();
        }

        // I slice, frame_num 0, idr_pic_id 0, no deblocking; each macroblock I_16x16 DC prediction, no coefficients
        static byte[] IdrSlice()
        {
            Bits bits = new Bits().Ue(0).Ue(7).Ue(0).Put(0, 4).Ue(0).Put(0, 2).Ue(0).Ue(1);
            for (int i = 0; i < Macroblocks; i++)
                bits.Ue(3).Ue(0).Ue(0).Put(1, 1);
            return bits.Trailing();
        }

        // ISO/IEC 14496-2 6.2.3: simple object, 4:2:0, low delay, rectangular, 30 ticks a second, Width x Height
        static byte[] Vol()
        {
            return new Bits().Put(0, 1).Put(1, 8).Put(0, 1).Put(1, 4).Put(1, 1).Put(1, 2).Put(1, 1).Put(0, 1).Put(0, 2)
                .Put(1, 1).Put(30, 16).Put(1, 1).Put(0, 1).Put(1, 1).Put(Width, 13).Put(1, 1).Put(Height, 13).Put(1, 1)
                .Put(0, 1).Put(1, 1).Put(0, 1).Put(0, 1).Put(0, 1).Put(1, 1).Put(1, 1).Put(0, 1).Put(0, 1).Stuffing();
        }

        // vop_coding_type 0 (I) or 1 (P), time increment (5 bits), QP 4. An I-VOP's macroblocks are intra with no
        // coefficients and DC size 0 (mcbpc, ac_pred_flag, cbpy, 4 luma and 2 chroma dct_dc_size); a P-VOP's not coded.
        static byte[] Vop(int type, int index)
        {
            Bits bits = new Bits().Put(type, 2).Put(0, 1).Put(1, 1).Put(index * 3 % 30, 5).Put(1, 1).Put(1, 1);
            if (type == 1)
                bits.Put(0, 1);
            bits.Put(0, 3).Put(4, 5);
            if (type == 1)
                bits.Put(1, 3);
            for (int i = 0; i < Macroblocks; i++)
            {
                if (type == 1)
                    bits.Put(1, 1);
                else
                    bits.Put(0x23, 6).Put(0x6DB, 12).Put(0xF, 4);
            }
            return new byte[] { 0, 0, 1, 0xB6 }.Concat(bits.Stuffing()).ToArray();
        }

        // Grey scale, quantizers 1, one-code Huffman tables (DC difference 0, AC end of block): 2 bits a block.
        static byte[] Jpeg()
        {
            List<byte> jpeg = new List<byte> { 0xFF, 0xD8, 0xFF, 0xDB, 0, 67, 0 };
            jpeg.AddRange(Enumerable.Repeat((byte)1, 64));
            jpeg.AddRange(new byte[] { 0xFF, 0xC0, 0, 11, 8, Height >> 8, Height & 0xFF, Width >> 8, Width & 0xFF, 1, 1, 0x11, 0 });
            foreach (byte table in new byte[] { 0x00, 0x10 })
            {
                jpeg.AddRange(new byte[] { 0xFF, 0xC4, 0, 20, table, 1 });
                jpeg.AddRange(new byte[16]);
            }
            jpeg.AddRange(new byte[] { 0xFF, 0xDA, 0, 8, 1, 1, 0x00, 0, 63, 0 });
            jpeg.AddRange(new byte[Macroblocks * 4 * 2 / 8]);
            jpeg.AddRange(new byte[] { 0xFF, 0xD9 });
            return jpeg.ToArray();
        }

        // count samples of a 440 Hz tone at 8 kHz from sample on, as G.711 µ-law (or A-law: codec G711ALaw)
        public static byte[] Tone(ref int sample, int count, int codec = G711MuLaw)
        {
            byte[] law = new byte[count];
            for (int i = 0; i < count; i++, sample++)
            {
                int pcm = (int)(8000 * Math.Sin(2 * Math.PI * 440 * sample / 8000.0));
                if (codec == G711ALaw)
                {
                    // 13-bit magnitude; segment = its top bit above the 5th, 4 bits below it; even bits inverted
                    int a = Math.Min(Math.Abs(pcm), 32767) >> 3, segment = 0;
                    while (a >> (segment + 5) != 0)
                        segment++;
                    law[i] = (byte)(((pcm >= 0 ? 0x80 : 0) | (segment << 4) | ((a >> Math.Max(segment, 1)) & 0x0F)) ^ 0x55);
                    continue;
                }
                int sign = pcm < 0 ? 0x80 : 0;
                pcm = Math.Min(Math.Abs(pcm), 32635) + 0x84;
                int exponent = 7;
                for (int mask = 0x4000; (pcm & mask) == 0 && exponent > 0; mask >>= 1)
                    exponent--;
                law[i] = (byte)~(sign | (exponent << 4) | ((pcm >> (exponent + 3)) & 0x0F));
            }
            return law;
        }

        // MSB-first bit writer with Exp-Golomb codes
        class Bits
        {
            readonly List<byte> _bytes = new List<byte>();
            int _count;

            public Bits Put(int value, int bits)
            {
                for (int b = bits - 1; b >= 0; b--, _count++)
                {
                    if (_count % 8 == 0)
                        _bytes.Add(0);
                    _bytes[_bytes.Count - 1] |= (byte)(((value >> b) & 1) << (7 - _count % 8));
                }
                return this;
            }

            public Bits Ue(int value)
            {
                int length = 0;
                while ((value + 1) >> (length + 1) != 0)
                    length++;
                return Put(0, length).Put(value + 1, length + 1);
            }

            // H.264 rbsp_trailing_bits: a 1, then 0s to the byte
            public byte[] Trailing()
            {
                Put(1, 1);
                return Put(0, (8 - _count % 8) % 8)._bytes.ToArray();
            }

            // MPEG-4 next_start_code stuffing: a 0, then 1s to the byte
            public byte[] Stuffing()
            {
                Put(0, 1);
                return Put(0x7F, (8 - _count % 8) % 8)._bytes.ToArray();
            }
        }
    }
}
