using System;
using App.Compression.Motion;
using Xunit;

namespace Tests.EvtaFen
{
    // The encoder fills its static VLC tables the first time one is set up: H.263 tests run one at a time.
    [Collection("H263")]
    public class H263EncoderTests
    {
        const int Width = 176;
        const int Height = 144;

        // A QCIF frame in YV12: a luma ramp with a bright square, flat chroma
        static byte[] Frame()
        {
            byte[] frame = new byte[Width * Height * 3 / 2];
            for (int y = 0; y < Height; y++)
                for (int x = 0; x < Width; x++)
                    frame[y * Width + x] = (byte)(x >= 60 && x < 100 && y >= 40 && y < 80 ? 220 : 30 + (x + y) / 2);
            // The first quarter after luma is V (110) and the second U (150).
            for (int i = Width * Height; i < frame.Length; i++)
                frame[i] = (byte)(i < Width * Height * 5 / 4 ? 110 : 150);
            return frame;
        }

        static H263Encoder Encoder(int width, int iPicDistance)
        {
            H263Encoder encoder = new H263Encoder();
            encoder.SetSize(width, Height);
            encoder.SetBitRate(64000);
            encoder.SetFrameRate(15);
            encoder.SetIPicDistance(iPicDistance);
            Assert.True(encoder.Configure());
            return encoder;
        }

        /// <summary>
        /// Reads count bits MSB first from bit position, moving position past them; count stays
        /// below 32 so the value fits an int.
        /// </summary>
        static int Bits(byte[] data, ref int position, int count)
        {
            int value = 0;
            for (int i = 0; i < count; i++, position++)
                value = (value << 1) | ((data[position >> 3] >> (7 - (position & 7))) & 1);
            return value;
        }

        // Picture header up to the picture type: TR, source format, PQUANT (the default set-up has the deblocking
        // filter on, so PTYPE is extended by PLUSPTYPE)
        static (int tr, int format, int type, int quant) Header(byte[] picture)
        {
            int p = 0;
            return Header(picture, ref p);
        }

        static (int tr, int format, int type, int quant) Header(byte[] picture, ref int p)
        {
            Assert.Equal(0x20, Bits(picture, ref p, 22)); // PSC
            int tr = Bits(picture, ref p, 8);
            // Then 7 in the 3-bit source format field, which says PLUSPTYPE follows.
            Assert.Equal(0x10, Bits(picture, ref p, 5));
            Assert.Equal(7, Bits(picture, ref p, 3));
            Assert.Equal(1, Bits(picture, ref p, 3)); // UFEP
            int format = Bits(picture, ref p, 3);
            Assert.Equal(0x208, Bits(picture, ref p, 15)); // OPPTYPE: only the deblocking filter
            int type = Bits(picture, ref p, 3);
            Assert.Equal(1, Bits(picture, ref p, 6)); // MPPTYPE rest
            Assert.Equal(0, Bits(picture, ref p, 1)); // CPM
            int quant = Bits(picture, ref p, 5);
            Assert.Equal(0, Bits(picture, ref p, 1)); // PEI
            return (tr, format, type, quant);
        }

        [Fact]
        public void FrameBecomesPictureWithStartCodeQcifFormatAndGobHeaders()
        {
            H263Encoder encoder = Encoder(Width, 10);
            byte[] first = encoder.EncodePicture(Frame());
            byte[] second = encoder.EncodePicture(Frame());

            Assert.Equal((0, 2, 0, 7), Header(first)); // QCIF, I picture, quantIPic
            Assert.Equal((2, 2, 1, 7), Header(second)); // 15 frames/s: 2 ticks of the 29.97 Hz picture clock, P picture

            // GOBs 1..8 of the nine each start byte aligned with GBSC, GN, GFID 0 (I), GQUANT
            int gob = 1;
            // A GBSC is byte aligned: two zero bytes, then a byte with its top bit set. Starting
            // at 3 skips the PSC, and i + 3 must still be inside the picture.
            for (int i = 3; i + 3 < first.Length; i++)
                if (first[i] == 0 && first[i + 1] == 0 && (first[i + 2] & 0x80) != 0)
                {
                    // The 13 bits after the 16 zero bits: GBSC's closing 1, GN in 5 bits, GFID in
                    // 2, GQUANT in 5. For GOB 1 that is 4096 + 128 + 7 = 4231.
                    Assert.Equal((1 << 12) | (gob << 7) | 7, (first[i + 2] << 8 | first[i + 3]) >> 3);
                    gob++;
                }
            // QCIF has nine GOBs and GOB 0 has no header, so eight are found.
            Assert.Equal(9, gob);
        }

        [Fact]
        public void StillSceneGivesSmallPPicturesUntilTheNextIPicture()
        {
            H263Encoder encoder = Encoder(Width, 3);
            byte[][] pictures = new byte[4][];
            for (int i = 0; i < 4; i++)
                pictures[i] = encoder.EncodePicture(Frame());

            Assert.Equal(new[] { 0, 1, 1, 0 }, Array.ConvertAll(pictures, p => Header(p).type));
            Assert.True(pictures[1].Length * 10 < pictures[0].Length, pictures[1].Length + " bytes");

            // nothing moved: in each GOB every macroblock is skipped (COD 1)
            int position = 0;
            Header(pictures[2], ref position);
            for (int gob = 0; gob < 9; gob++)
            {
                if (gob > 0)
                {
                    // Each GOB header starts on a byte boundary.
                    position = (position + 7) & ~7;
                    Assert.Equal(0, Bits(pictures[2], ref position, 16)); // GBSC, GN, GFID 1 (P), GQUANT
                    Assert.Equal((1 << 12) | (gob << 7) | (1 << 5) | 7, Bits(pictures[2], ref position, 13));
                }
                // One QCIF GOB is one row of 11 macroblocks, each a single COD bit of 1.
                Assert.Equal(0x7ff, Bits(pictures[2], ref position, 11));
            }
            // Nothing follows the last GOB but the padding to a whole byte.
            Assert.Equal(pictures[2].Length, (position + 7) >> 3);
        }

        [Fact]
        public void ChangedMacroblockOfPPictureIsCodedIntra()
        {
            H263Encoder encoder = Encoder(Width, 10);
            byte[] frame = new byte[Width * Height * 3 / 2];
            Array.Fill(frame, (byte)100, 0, Width * Height);
            Array.Fill(frame, (byte)128, Width * Height, Width * Height / 2);
            encoder.EncodePicture(frame);
            // Only the top-left macroblock's luma changes, to 140; chroma stays 128.
            for (int y = 0; y < 16; y++)
                Array.Fill(frame, (byte)140, y * Width, 16);
            byte[] picture = encoder.EncodePicture(frame);

            int position = 0;
            Assert.Equal(1, Header(picture, ref position).type);
            Assert.Equal(0, Bits(picture, ref position, 1)); // COD: coded
            Assert.Equal(3, Bits(picture, ref position, 5)); // MCBPC: INTRA, no chroma coefficients
            Assert.Equal(3, Bits(picture, ref position, 4)); // CBPY of an INTRA macroblock (not inverted): none
            for (int block = 0; block < 6; block++)
                Assert.Equal(block < 4 ? 140 : 255, Bits(picture, ref position, 8)); // INTRADC (255 stands for 128)
            // The other 10 macroblocks of the first row, each COD 1.
            Assert.Equal(0x3ff, Bits(picture, ref position, 10)); // the rest of the GOB skipped
        }

        [Fact]
        public void ParametersOutOfRangeAreRefused()
        {
            // Assert.Throws wants exactly Exception, not a subclass; 175 is odd.
            Exception oddWidth = Assert.Throws<Exception>(() => Encoder(Width - 1, 10));
            Assert.Equal("Width must be even", oddWidth.Message);
            Exception noIPictures = Assert.Throws<Exception>(() => Encoder(Width, 0));
            Assert.Equal("IPicdist must be at least 1", noIPictures.Message);

            H263Encoder encoder = new H263Encoder();
            encoder.SetSize(Width, Height);
            encoder.SetIPicDistance(10);
            // No bit rate was set, so Configure refuses.
            Assert.Equal("BitRate must be positive", Assert.Throws<Exception>(() => encoder.Configure()).Message);
        }
    }
}
