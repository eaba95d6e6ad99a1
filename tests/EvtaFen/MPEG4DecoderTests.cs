/*
 * Checks MPEG-4 Part 2 decoder set-up: FirstFrame writes video object and video object layer start
 * codes, then a VOL header packed bit by bit from value and width pairs with the requested width
 * and height, then a fixed VOP. Init must take the picture size from the VOL, and each later
 * Decode returns a YV12 picture of that size. Without a VOL, Init fails and the size stays at -1.
 */
using System.Collections.Generic;
using EvtaFen.Video;
using Xunit;

namespace Tests.EvtaFen
{
    public class MPEG4DecoderTests
    {
        // A camera's first frame: video object, video object layer (ISO/IEC 14496-2 6.2.3) of width x height, I-VOP.
        static byte[] FirstFrame(int width, int height)
        {
            List<byte> frame = new List<byte> { 0, 0, 1, 0x00, 0, 0, 1, 0x20 };
            // Each pair is a value and its bit count, written most significant bit first; the
            // width and height take 13 bits each.
            int[] fields =
            {
                0, 1,  1, 8,  0, 1,  1, 4,          // random_accessible_vol, simple object, no layer id, square pixels
                1, 1,  1, 2,  1, 1,  0, 1,          // vol_control_parameters: 4:2:0, low_delay, no vbv
                0, 2,  1, 1,  30, 16,  1, 1,  0, 1, // rectangular, marker, time increment resolution 30, marker, no fixed rate
                1, 1,  width, 13,  1, 1,  height, 13,  1, 1,
                0, 1,  1, 1,  0, 1,  0, 1,  0, 1,  1, 1,  1, 1,  0, 1,  0, 1,
            };
            List<int> bits = new List<int>();
            for (int i = 0; i < fields.Length; i += 2)
                for (int b = fields[i + 1] - 1; b >= 0; b--)
                    bits.Add((fields[i] >> b) & 1);
            bits.Add(0);                                             // next_start_code stuffing: 0, then 1s
            while (bits.Count % 8 != 0)
                bits.Add(1);
            for (int i = 0; i < bits.Count; i += 8)
            {
                int value = 0;
                for (int b = 0; b < 8; b++)
                    value = (value << 1) | bits[i + b];
                frame.Add((byte)value);
            }
            frame.AddRange(Vop());
            return frame.ToArray();
        }

        /// <summary>
        /// Each call returns a new array, so no test shares a buffer with the decoder.
        /// </summary>
        static byte[] Vop() { return new byte[] { 0, 0, 1, 0xB6, 0x10, 0x60, 0x2B, 0xC4, 0x7F, 0x30 }; }

        [Fact]
        public void InitReadsTheSizeFromTheVolAndEachVopGivesAPictureOfThatSize()
        {
            MPEG4Decoder decoder = new MPEG4Decoder();
            decoder.OutputFormat = OutputProviderFormat.YV12;
            Assert.True(decoder.Init(FirstFrame(320, 240)));
            Assert.Equal(320, decoder.Width);
            Assert.Equal(240, decoder.Height);

            byte[] picture = decoder.Decode(Vop(), Vop().Length);
            // YV12 is a full luma plane plus two quarter-size chroma planes: 76800 + 2*19200 =
            // 115200 bytes.
            Assert.Equal(320 * 240 * 3 / 2, picture.Length);
            byte[] iFrame = FirstFrame(320, 240);                   // later I-frames repeat the headers
            Assert.Equal(320 * 240 * 3 / 2, decoder.Decode(iFrame, iFrame.Length).Length);
        }

        [Fact]
        public void InitWithoutAVolFails()
        {
            MPEG4Decoder decoder = new MPEG4Decoder();
            // A VOP alone has no VOL to take the size from.
            Assert.False(decoder.Init(Vop()));
            Assert.Equal(-1, decoder.Width);
            Assert.Equal(-1, decoder.Height);
        }
    }
}
