/*
 * Runs the VNP media stream sources end to end: a CameraAndClient pair streams a live profile, the
 * client's completed video or audio frames go to a VNPMediaVideoStreamSource or
 * VNPMediaAudioStreamSource, and a MediaElement set to that source is polled for the samples it
 * pulls. Each test builds its own camera and source in a using block, waits with Until for enough
 * samples, and checks them against what the client received or against the codec's expected size
 * and shape. It then stops the viewer before closing the source. The "VNP" collection keeps these
 * tests from running in parallel with each other, which matters because StreamVideoBuffer.Instance
 * is one shared buffer checked after Close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Media;
using SELRELIA.DRAMEREL.VNPMedia;
using SELRELIA.DRAMEREL.VNPStreamer;
using Tests.VNP;
using Xunit;

namespace Tests.VNPMedia
{
    // The media sources fed by VNPClient from the camera stand-in as the WebViewer wires them, pulled by a MediaElement.
    [Collection("VNP")]
    public class VNPMediaTests
    {
        /// <summary>
        /// The picture size every video source here is built with; 320 x 240 gives the 115200-byte
        /// YV12 frame checked in the MPEG-4 test.
        /// </summary>
        const int Width = 320, Height = 240;

        // Live profile (1 H.264, 2 MPEG-4, 3 MJPEG) into a video source; the frames the client got are collected.
        static MediaElement PlayVideo(CameraAndClient c, VNPMediaVideoStreamSource source, int profile, List<byte[]> frames)
        {
            // The collector is subscribed ahead of the source, and the list is locked because
            // tests read it while frames may still arrive.
            c.Client.OnVideoFrameCompleted += (h, frame) => { lock (frames) frames.Add(frame); };
            c.Client.OnVideoFrameCompleted += source.OnVideo;
            // Both handlers are attached before the live stream starts, so no frame arrives
            // unhandled.
            c.Live(profile);
            c.ClientSays("video");
            MediaElement viewer = new MediaElement();
            viewer.SetSource(source);
            viewer.Play();
            return viewer;
        }

        /// <summary>
        /// Polls every 20 ms and returns as soon as the condition holds, even on the first check;
        /// after 15 seconds without it, the assertion fails with "not seen: " and the description.
        /// </summary>
        static void Until(Func<bool> condition, string what)
        {
            DateTime end = DateTime.Now.AddSeconds(15);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "not seen: " + what);
                Thread.Sleep(20);
            }
        }

        [Fact]
        public void H264FramesComeOutAsVideoSamples()
        {
            using (CameraAndClient c = new CameraAndClient())
            {
                List<byte[]> frames = new List<byte[]>();
                VNPMediaVideoStreamSource source = new VNPMediaVideoStreamSource(Width, Height, CodecType.H264, 100, 1000000, false);
                MediaElement viewer = PlayVideo(c, source, 1, frames);
                // Byte equality with a frame the client received shows that H.264 frames reach the
                // viewer unchanged.
                Until(() => viewer.SampleCount(MediaStreamType.Video) > 12, "12 video samples");
                byte[] sample = viewer.LastSample(MediaStreamType.Video);
                lock (frames)
                    Assert.Contains(frames, f => f.SequenceEqual(sample));
                Assert.Equal(0, viewer.SampleCount(MediaStreamType.Audio));
                viewer.Stop();
                source.Close();
            }
        }

        [Fact]
        public void Mpeg4FramesAreDecodedToYV12Samples()
        {
            using (CameraAndClient c = new CameraAndClient())
            {
                VNPMediaVideoStreamSource source = new VNPMediaVideoStreamSource(Width, Height, CodecType.MPEG4, 100);
                MediaElement viewer = PlayVideo(c, source, 2, new List<byte[]>());
                Until(() => viewer.SampleCount(MediaStreamType.Video) > 3, "3 video samples");
                // YV12 uses 12 bits a pixel: 320 x 240 = 76800 luma bytes plus two quarter-size
                // chroma planes of 19200 each, 115200 in all.
                Assert.Equal(Width * Height * 3 / 2, viewer.LastSample(MediaStreamType.Video).Length);
                viewer.Stop();
                source.Close();
            }
        }

        [Fact]
        public void MjpegFramesQueueForTheViewerToDecode()
        {
            using (CameraAndClient c = new CameraAndClient())
            {
                VNPMediaVideoStreamSource source = new VNPMediaVideoStreamSource(Width, Height, CodecType.MJPEG, 100);
                MediaElement viewer = PlayVideo(c, source, 3, new List<byte[]>());
                // The frame is pulled straight from the source; it must carry an MJPEG header and
                // the JPEG start (FF D8) and end (FF D9) markers, and no frame becomes a
                // MediaElement sample.
                FrameInfo frame = source.GetNextVideoFrame();
                Assert.Equal(CodecType.MJPEG, MediaVideoHeader.GetCodecType(frame.AVHeader));
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, frame.Frame.Take(2));
                Assert.Equal(new byte[] { 0xFF, 0xD9 }, frame.Frame.Skip(frame.Frame.Length - 2));
                Assert.Equal(0, viewer.SampleCount(MediaStreamType.Video));
                viewer.Stop();
                source.Close();
            }
        }

        [Fact]
        public void FramesOfAnotherCodecRaiseOnError()
        {
            using (CameraAndClient c = new CameraAndClient())
            {
                // An H.264 source is fed profile 2 (MPEG-4) frames, so it must raise OnError
                // within 15 seconds and give the viewer nothing.
                VNPMediaVideoStreamSource source = new VNPMediaVideoStreamSource(Width, Height, CodecType.H264, 100, 1000000, false);
                using (ManualResetEventSlim error = new ManualResetEventSlim())
                {
                    source.OnError += () => error.Set();
                    MediaElement viewer = PlayVideo(c, source, 2, new List<byte[]>());
                    Assert.True(error.Wait(15000));
                    Assert.Equal(0, viewer.SampleCount(MediaStreamType.Video));
                    viewer.Stop();
                    source.Close();
                }
            }
        }

        [Theory]
        [InlineData(CodecType.G711_MULAW)]
        [InlineData(CodecType.G711_APLAW)]
        public void G711AudioComesOutAsPcm16Samples(CodecType law)
        {
            // The camera takes the law as its audio codec number, so it encodes with the same
            // G.711 law the source decodes.
            using (CameraAndClient c = new CameraAndClient(audio: (int)law))
            {
                VNPMediaAudioStreamSource source = new VNPMediaAudioStreamSource(law, 100);
                c.Client.OnAudioFrameCompleted += source.OnAudio;
                c.Live();
                c.ClientSays("audio");
                MediaElement sound = new MediaElement();
                sound.SetSource(source);
                sound.Play();
                Until(() => sound.SampleCount(MediaStreamType.Audio) > 3, "3 audio samples");
                byte[] pcm = sound.LastSample(MediaStreamType.Audio);
                Assert.Equal(800, pcm.Length);                              // 400 G.711 bytes, 16 bits each
                // Reads the 400 samples as Int16 in machine byte order and takes the largest
                // magnitude; the band of 500 either side leaves room for G.711's coarse steps at
                // that level.
                int peak = Enumerable.Range(0, 400).Max(i => Math.Abs((int)BitConverter.ToInt16(pcm, 2 * i)));
                Assert.InRange(peak, 7500, 8500);                           // the camera's tone of amplitude 8000
                sound.Stop();
                source.Close();
            }
        }

        [Fact]
        public void CloseStopsTheSource()
        {
            using (CameraAndClient c = new CameraAndClient())
            {
                VNPMediaVideoStreamSource source = new VNPMediaVideoStreamSource(Width, Height, CodecType.MPEG4, 100);
                MediaElement viewer = PlayVideo(c, source, 2, new List<byte[]>());
                Until(() => viewer.SampleCount(MediaStreamType.Video) > 0, "a video sample");
                viewer.Stop();
                source.Close();
                // Counts are taken after Close, then the client's count is brought three frames
                // further, so frames keep arriving while the source is closed. The shared buffer
                // must stay empty, GetNextVideoFrame must return null, and the viewer must get no
                // new sample.
                int samples = viewer.SampleCount(MediaStreamType.Video), frames = c.ClientCount("video");
                c.ClientCountIs("video", frames + 3);
                Assert.Equal(0, StreamVideoBuffer.Instance.GetCount());
                Assert.Null(source.GetNextVideoFrame());
                Assert.Equal(samples, viewer.SampleCount(MediaStreamType.Video));
            }
        }
    }
}
