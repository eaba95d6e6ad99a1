using System;
using System.IO;
using System.Reflection;
using App.Compression.Motion;
using Xunit;

namespace Tests.EvtaFen
{
    /// <summary>
    /// In the same collection as the encoder tests, so xUnit runs these one at a time with them
    /// while the encoder fills its static VLC tables.
    /// </summary>
    [Collection("H263")]
    public class H263DecoderTests
    {
        const int Width = 176;
        const int Height = 144;
        const int Luma = Width * Height;

        // QCIF in YV12, V 180, U 100; luma flat 100 left of x = 80 and a gradient right of it, or a texture with a
        // bright square at `shift`
        static byte[] Frame(int shift, bool flat = false)
        {
            // YV12 of QCIF: 25344 luma bytes, then V and U of 6336 each, 38016 in all.
            byte[] frame = new byte[Luma * 3 / 2];
            // The square is 40x40 and starts at x = 60 + shift, so it never lines up with the
            // 16-pixel macroblock grid.
            for (int y = 0; y < Height; y++)
                for (int x = 0; x < Width; x++)
                    frame[y * Width + x] = (byte)(flat ? (x < 80 ? 100 : 30 + (x + y) / 2)
                        : x >= 60 + shift && x < 100 + shift && y >= 40 && y < 80 ? 220 : 30 + (x * 3 + y * 2) % 97);
            // YV12 puts V before U: V fills 25344..31679 and U 31680..38015.
            Array.Fill(frame, (byte)180, Luma, Luma / 4);
            Array.Fill(frame, (byte)100, Luma * 5 / 4, Luma / 4);
            return frame;
        }

        // The default encoder: quantiser 7, GOB headers, deblocking filter (PLUSPTYPE)
        static H263Encoder Encoder()
        {
            H263Encoder encoder = new H263Encoder();
            encoder.SetSize(Width, Height);
            encoder.SetBitRate(64000);
            encoder.SetFrameRate(15);
            encoder.SetIPicDistance(10);
            Assert.True(encoder.Configure());
            return encoder;
        }

        // What the encoder keeps as the reference (its reconstruction of the last picture), in YV12
        static byte[] Reconstruction(H263Encoder encoder)
        {
            // Reads a private field by name, so renaming blockBuffers makes GetField return null
            // and this line throw; element 1 is the reference picture.
            H263Codec2.Picture picture = ((H263Codec2.Picture[])typeof(H263Encoder)
                .GetField("blockBuffers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(encoder))[1];
            // With 11 macroblocks per row this is 208, and the chroma rows below step by half of
            // it, 104.
            int stride = (picture.MbPerRow + 2) * 16; // a macroblock of border each side
            byte[] frame = new byte[Luma * 3 / 2];
            for (int y = 0; y < Height; y++)
                Array.Copy(picture.PlaneY, picture.PredOffsetY + y * stride, frame, y * Width, Width);
            for (int y = 0; y < Height / 2; y++)
            {
                // Cr goes to the V slot and Cb to the U slot, in YV12 order.
                Array.Copy(picture.PlaneCr, picture.PredOffsetCr + y * stride / 2, frame, Luma + y * Width / 2, Width / 2);
                Array.Copy(picture.PlaneCb, picture.PredOffsetCb + y * stride / 2, frame, Luma * 5 / 4 + y * Width / 2, Width / 2);
            }
            return frame;
        }

        [Fact]
        public void IPictureGivesBackTheFrameWithinTheQuantiserError()
        {
            byte[] frame = Frame(0, true);
            byte[] decoded = new H263Codec.H263Decoder().Decode(Encoder().EncodePicture(frame));

            // The decoder always hands back the whole YV12 picture. The loop below stops at 64
            // because the macroblock at 64..79 borders the gradient at x = 80, where the
            // deblocking filter can move its samples.
            Assert.Equal(Luma * 3 / 2, decoded.Length);
            // the flat blocks away from the edge of the gradient come back as they were, V then U
            for (int y = 0; y < Height; y++)
                for (int x = 0; x < 64; x++)
                    Assert.Equal(100, decoded[y * Width + x]);
            Assert.All(decoded[Luma..(Luma * 5 / 4)], v => Assert.Equal(180, v));
            Assert.All(decoded[(Luma * 5 / 4)..], u => Assert.Equal(100, u));

            // The error is summed in a double; an exact match leaves it 0, the division gives
            // infinity and the check still passes.
            double error = 0;
            for (int i = 0; i < Luma; i++)
                error += (decoded[i] - frame[i]) * (decoded[i] - frame[i]);
            // PSNR above 35 dB means a mean squared error below 255² / 10^3.5, about 20.6.
            Assert.True(10 * Math.Log10(255.0 * 255.0 * Luma / error) > 35, "Y PSNR");
        }

        [Fact]
        public void PPicturesDecodeToTheEncodersReconstruction()
        {
            H263Encoder encoder = Encoder();
            H263Codec.H263Decoder decoder = new H263Codec.H263Decoder();
            for (int i = 0; i < 4; i++)
            {
                byte[] decoded = decoder.Decode(encoder.EncodePicture(Frame(3 * i)));
                Assert.Equal(i == 0 ? Model.PictureType.IPicture : Model.PictureType.PPicture, decoder.VideoSeq.VideoPicture.picture_coding_type);
                // Byte for byte: any mismatch in prediction between encoder and decoder would
                // drift and show here.
                Assert.Equal(Reconstruction(encoder), decoded);
            }
            // MBinfo is that of the last picture decoded.
            Assert.Contains(decoder.VideoSeq.MBinfo, mb => mb.mv[0].dx != 0); // the square was followed
        }

        [Fact]
        public void Rgb24OutputIsBgrOfEachSample()
        {
            H263Codec.H263Decoder decoder = new H263Codec.H263Decoder();
            decoder.outputFormat = global::EvtaFen.Video.OutputProviderFormat.RGB24;
            byte[] rgb = decoder.Decode(Encoder().EncodePicture(Frame(0, true)));

            // Three bytes per pixel with no chroma subsampling: 76032 bytes.
            Assert.Equal(Luma * 3, rgb.Length);
            // Y 100, Cb 100, Cr 180 (ITU-R BT.601) in the flat part, first and last row
            Assert.Equal(new byte[] { 37, 76, 190 }, rgb[0..3]);
            // Pixel x = 20 of the last row, inside the flat part left of x = 80.
            Assert.Equal(new byte[] { 37, 76, 190 }, rgb[((Height - 1) * Width * 3 + 60)..((Height - 1) * Width * 3 + 63)]);
        }

        [Fact]
        public void TruncatedOrCorruptPictureIsReportedAndTheStreamGoesOn()
        {
            H263Encoder encoder = Encoder();
            byte[] first = encoder.EncodePicture(Frame(0));
            byte[] second = encoder.EncodePicture(Frame(3));
            H263Codec.H263Decoder decoder = new H263Codec.H263Decoder();

            // Half a picture must give null and raise the error flag.
            Assert.Null(decoder.Decode(first[..(first.Length / 2)]));
            Assert.Equal(1, decoder.h263_out.GetErrorFlag());
            // Ten bytes with no zero run at all.
            Assert.Null(decoder.Decode(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 })); // no picture start code
            Assert.Equal(1, decoder.h263_out.GetErrorFlag());

            // The errors above must not leave the decoder unable to take the next good picture.
            Assert.NotNull(decoder.Decode(first));
            byte[] corrupt = (byte[])second.Clone();
            // The first 8 bytes of the header are kept and the rest set to 0xff, which holds no
            // start code.
            Array.Fill(corrupt, (byte)0xff, 8, corrupt.Length - 8);
            Assert.Null(decoder.Decode(corrupt));
            // The rejected picture must not have replaced the reference, or this decode would
            // differ from the encoder's.
            Assert.Equal(Reconstruction(encoder), decoder.Decode(second)); // predicted from the first picture still
        }

        [Fact]
        public void PictureFollowedByZeroBytesIsDecoded()
        {
            byte[] picture = Encoder().EncodePicture(Frame(0));
            // Four zero bytes follow the picture.
            byte[] padded = new byte[picture.Length + 4]; // e.g. a buffer of the frame's size plus stuffing
            picture.CopyTo(padded, 0);
            H263Codec.H263Decoder decoder = new H263Codec.H263Decoder();

            // Each input goes to its own new decoder, so neither decode is predicted from the
            // other.
            Assert.Equal(new H263Codec.H263Decoder().Decode(picture), decoder.Decode(padded));
            // The zero tail must not count as an error.
            Assert.Equal(0, decoder.h263_out.GetErrorFlag());
        }

        // Made once by ffmpeg's h263p encoder (-threads 1 -q:v 2) from two 176x432 frames, luma 60 but the last 16 lines,
        // 200 then 120: 27 macroblock rows in GOBs of two rows, the last GOB one row; the P picture starts at 1982
        [Fact]
        public void LastGobOfACustomSizeWithTwoRowsPerGobDecodesInPlace()
        {
            const int height = 432;
            // The stream file is read from the test output directory.
            byte[] stream = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "EvtaFen", "Custom432.h263"));
            H263Codec.H263Decoder decoder = new H263Codec.H263Decoder();
            Model.EncoderParams parameters = new Model.EncoderParams();
            // The custom size is set after InitStreamInfo and before OpenStream, so OpenStream is
            // given 176x432.
            decoder.InitStreamInfo(parameters, 0);
            parameters.Width = Width;
            parameters.Height = height;
            decoder.OpenStream(parameters);

            // Each element holds one picture and the luma expected in its last 16 lines.
            foreach ((byte[] picture, int bottom) in new[] { (stream[..1982], 200), (stream[1982..], 120) })
            {
                byte[] decoded = decoder.Decode(picture);
                Assert.Equal(0, decoder.h263_out.GetErrorFlag());
                // as ffmpeg decodes it: row 13 (the first of GOB 6) stays 60, the last row is the bottom's
                Assert.All(decoded[(216 * Width)..(217 * Width)], v => Assert.InRange(v, 59, 61));
                Assert.All(decoded[(424 * Width)..(425 * Width)], v => Assert.InRange(v, bottom - 1, bottom + 1));
            }
        }

        // Made once by ffmpeg's h263p encoder with the alternative INTER VLC (Annex S; -threads 1 -aiv 1 -qscale:v 8)
        // from a flat grey QCIF frame and one with noise in six luminance blocks (coded with the INTRA TCOEF table)
        // and a chrominance patch (macroblocks of CBPC 3, whose CBPY is not inverted); the P picture starts at 667
        [Fact]
        public void AlternativeInterVlcPicturesOfFfmpegDecode()
        {
            byte[] stream = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "EvtaFen", "AnnexS.h263"));
            H263Codec.H263Decoder decoder = new H263Codec.H263Decoder();
            Assert.NotNull(decoder.Decode(stream[..667]));
            byte[] decoded = decoder.Decode(stream[667..]);

            Assert.Equal(0, decoder.h263_out.GetErrorFlag());
            // as ffmpeg decodes it: the patch V 169, U 97, the noise blocks' luminance to the transform's rounding
            Assert.Equal(169, decoded[Luma + 30 * Width / 2 + 30]);
            Assert.Equal(97, decoded[Luma * 5 / 4 + 30 * Width / 2 + 30]);
            int sum = 0;
            // Each pair names an 8x8 luma block; (6, 6) covers pixels 48..55 in both directions.
            // 384 samples are summed.
            foreach ((int x, int y) in new[] { (6, 6), (7, 6), (8, 7), (9, 6), (9, 7), (7, 8) })
                for (int i = 0; i < 64; i++)
                    sum += decoded[(y * 8 + i / 8) * Width + x * 8 + i % 8];
            // ±3 on the sum of all 384 samples, not on each sample.
            Assert.InRange(sum, 49974 - 3, 49974 + 3);
        }
    }
}
