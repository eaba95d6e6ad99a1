/*
 * Checks H.264 parameter-set parsing into picture metrics and three reconstruction steps: the loop
 * filter on a 16x16 luma plane, DC-only macroblock reconstruction into a FrameBuffer, and half-pel
 * block interpolation. The Picture and Luma helpers write and read luma through YOffset and
 * YStride, and they convert between the sbyte planes and 0..255 values. Each test builds its own
 * objects, so the tests share no state.
 */
using System;
using App.Sampling.CompositionOffsets;
using App.Sampling.SampleSizes;
using EvtaFen.Video.H264;
using MediaCodec.MotionCore;
using Xunit;

namespace Tests.EvtaFen
{
    public class H264AndPostProcessingTests
    {
        [Fact]
        public void ParameterSetsGiveSizeProfileAndLevel()
        {
            // The SPS and PPS are passed as one comma-separated base64 string, the same form as an
            // SDP sprop-parameter-sets value.
            H264Metrics qcif = new H264ParameterSet("Z0IAHvQWJyA=,aM48gA==").GetMetrics();
            Assert.Equal((176, 144, 66, 30), (qcif.PixelWidth, qcif.PixelHeight, (int)qcif.Profile, qcif.Level));

            // High profile, 120x68 macroblocks cropped by 4 chroma rows at the bottom
            string sps = Convert.ToBase64String(Convert.FromHexString("67640028ace80780227e54"));
            // The 68 macroblock rows give 1088 luma rows, and 4 cropped chroma rows remove 8 of
            // them, which leaves 1080.
            H264Metrics hd = new H264ParameterSet(sps + ",aO48sA==").GetMetrics();
            Assert.Equal((1920, 1080, H264Profile.High, 4), (hd.PixelWidth, hd.PixelHeight, hd.Profile, hd.Crop_Bottom));
        }

        [Fact]
        public void HighFourFourFourParameterSetGivesItsSize()
        {
            // High 4:4:4 Predictive (244), chroma_format_idc 3, all 12 scaling lists sent (default), 80x45 macroblocks
            string sps = Convert.ToBase64String(Convert.FromHexString("67f4001f91b08c2308c2308c2308c2308c2308c23b280a00b720"));
            // 80x45 macroblocks of 16 pixels give 1280x720 with no cropping.
            H264Metrics m = new H264ParameterSet(sps + ",aO48sA==").GetMetrics();
            Assert.Equal((1280, 720, 244), (m.PixelWidth, m.PixelHeight, (int)m.Profile));
        }

        /// <summary>
        /// Values are cast to sbyte, so a luma of 200 is stored as -56.
        /// </summary>
        static FrameBuffer Picture(Func<int, int, int> luma)
        {
            FrameBuffer frame = new FrameBuffer(16, 16);
            for (int y = 0; y < 16; y++)
                for (int x = 0; x < 16; x++)
                    frame.YPlane()[frame.YOffset() + y * frame.YStride() + x] = (sbyte)luma(x, y);
            return frame;
        }

        static int Luma(FrameBuffer frame, int x, int y)
        {
            // The 0xff mask undoes the sbyte storage, so -56 reads back as 200.
            return frame.YPlane()[frame.YOffset() + y * frame.YStride() + x] & 0xff;
        }

        [Fact]
        public void LoopFilterSmoothsBlockEdgesAndLeavesFlatPictureAlone()
        {
            FrameTransformer[] quantizers = { new FrameTransformer { Band = 8 } };

            FrameBuffer flat = Picture((x, y) => 200);
            // The clone keeps the unfiltered bytes for an exact comparison: a flat picture has no
            // step at any block edge, so the filter must not change it.
            sbyte[] before = (sbyte[])flat.YPlane().Clone();
            new LoopFilter().ReconstructMacroblock(flat, quantizers, 1, 1, 1, 4, 0, 0, false);
            Assert.Equal(before, flat.YPlane());

            // The step of 10 sits on the inner vertical block edge at x = 8.
            FrameBuffer edge = Picture((x, y) => x < 8 ? 100 : 110);
            new LoopFilter().ReconstructMacroblock(edge, quantizers, 1, 1, 1, 4, 0, 0, false);
            // After filtering, each column must be the same in every row, and from x = 3 to 12
            // luma must rise by 0 to 3 per pixel: the filter spreads the step over several pixels
            // instead of keeping it at one edge.
            for (int y = 0; y < 16; y++)
            {
                for (int x = 3; x < 12; x++)
                {
                    Assert.Equal(Luma(edge, x, 0), Luma(edge, x, y));
                    Assert.InRange(Luma(edge, x + 1, y) - Luma(edge, x, y), 0, 3);
                }
            }
        }

        [Fact]
        public void FrameBufferPutsDcOnlyMacroblock()
        {
            // Two macroblocks side by side; only macroblock 1 is reconstructed, so column 15 of
            // macroblock 0 keeps its initial 0.
            FrameBuffer frame = new FrameBuffer(32, 16);
            short[][] blocks = new short[6][];
            // Four luma blocks followed by U and V. A DC of level*8 comes back as that level in
            // every pixel, and 300 is clamped to 255.
            int[] levels = { 16, 100, 235, 300, 128, 60 };
            for (int i = 0; i < 6; i++)
            {
                blocks[i] = new short[64];
                blocks[i][0] = (short)(levels[i] * 8);
            }
            frame.ReconstructMacroblock(blocks, 1, 0, false);

            Assert.Equal(0, Luma(frame, 15, 0));
            // Luma blocks are in raster order inside the macroblock: top-left at (16,0), top-right
            // at (31,7), bottom-left at (16,8), bottom-right at (31,15).
            Assert.Equal((16, 100, 235, 255), (Luma(frame, 16, 0), Luma(frame, 31, 7), Luma(frame, 16, 8), Luma(frame, 31, 15)));
            // The chroma stride is half the luma stride, and chroma column 8 starts macroblock 1.
            // The same offset is used for V, and +7 reaches its last column.
            int chroma = frame.UOffset() + 7 * (frame.YStride() / 2) + 8;
            Assert.Equal((128, 60), (frame.UPlane()[chroma] & 0xff, frame.VPlane()[chroma + 7] & 0xff));
        }

        [Fact]
        public void HalfPelBlockAveragesNeighbours()
        {
            sbyte[] source = new sbyte[16 * 16];
            for (int i = 0; i < source.Length; i++)
                source[i] = (sbyte)(i % 16 * 15 + i / 16);
            sbyte[] target = new sbyte[16 * 16];

            HalfPelBlock.DispatchByFraction(target, 0, source, 0, 0, 0, 3, 1, 16, false);  // 1.5 right, 0.5 down
            for (int y = 0; y < 8; y++)
            {
                for (int x = 0; x < 8; x++)
                {
                    // Each output averages source columns x+1 and x+2 on rows y and y+1, rounding
                    // up at halves. For x = 0, y = 0: 15+30+16+31 = 92 and (92+2)>>2 = 23.
                    int sum = (x + 1) * 15 + y + (x + 2) * 15 + y + (x + 1) * 15 + y + 1 + (x + 2) * 15 + y + 1;
                    Assert.Equal((sum + 2) >> 2, target[y * 16 + x] & 0xff);
                }
            }
        }
    }
}
