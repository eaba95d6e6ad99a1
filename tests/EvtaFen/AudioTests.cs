/*
 * Unit tests for the audio pipeline: sample conversion, channel mixing and rate conversion in
 * Resampler, DTMF tone generation and detection, G.711 µ-law packetising into RTP, and a PCM media
 * stream source played through a MediaElement. Each test builds its own objects, so none depends
 * on another's state. The last test polls the element from the test thread, because the source
 * feeds it from a thread of its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Media;
using EvtaFen.Audio;
using EvtaFen.Audio.AudioStreamSources;
using EvtaFen.Audio.Tones;
using EvtaFen.Protocols.Streaming.Rtp;
using Xunit;

namespace Tests.EvtaFen
{
    public class AudioTests
    {
        [Fact]
        public void ResamplerTurnsLittleEndianBytesIntoShortsAndBack()
        {
            Resampler resampler = new Resampler();
            byte[] bytes = { 0xAA, 0x34, 0x12, 0xFE, 0xFF };
            // The segment skips the leading 0xAA, so the four bytes are read as little-endian
            // pairs: 34 12 gives 0x1234, and FE FF gives 0xFFFE, which is -2.
            short[] samples = resampler.ToShortArray(new ArraySegment<byte>(bytes, 1, 4));
            Assert.Equal(new short[] { 0x1234, -2 }, samples);
            // Converting back must give exactly the four bytes of the segment.
            Assert.Equal(bytes.Skip(1), resampler.ToByteArray(new ArraySegment<short>(samples)));
        }

        [Fact]
        public void ResamplerMixesStereoToMono()
        {
            // Each interleaved left/right pair is averaged: (100 + 200) / 2 = 150 and (-100 +
            // -300) / 2 = -200.
            Assert.Equal(new short[] { 150, -200 }, new Resampler().StereoToMono(new short[] { 100, 200, -100, -300 }));
        }

        [Fact]
        public void ResamplerExtractsOneChannel()
        {
            short[] stereo = { 1, 2, 3, 4 };
            Resampler resampler = new Resampler();
            // With no selection the left channel, the even indices, is taken; Right takes the odd
            // indices.
            Assert.Equal(new short[] { 1, 3 }, resampler.ExtractChannel(stereo));
            Assert.Equal(new short[] { 2, 4 }, resampler.ExtractChannel(stereo, Resampler.ResampleChannelSelection.Right));
        }

        [Fact]
        public void ResamplerTakesOneSampleIn5Point5From44100To8000Hz()
        {
            // With a ramp, each output value equals the index of the input sample it was taken
            // from.
            short[] ramp = Enumerable.Range(0, 441).Select(i => (short)i).ToArray();
            short[] output = new Resampler().Resample(ramp);
            // At the default rates, 441 input samples cover 10 ms, which is 80 samples at 8000 Hz.
            Assert.Equal(80, output.Length);
            // The step is 44100 / 8000 = 5.5125 input samples, and the expected indices are (k +
            // 1) × 5.5125 rounded down: 5, 11, 16 and 22 for k = 0 to 3.
            Assert.Equal(new short[] { 5, 11, 16, 22 }, output.Take(4));
            // The 80th step lands at 441, one past the end, and the expected value is the ramp's
            // last sample, 440.
            Assert.Equal(440, output[79]);
        }

        [Fact]
        public void ResamplerRepeatsEachSampleFrom8000To16000Hz()
        {
            Resampler resampler = new Resampler { InputFrequency = 8000, OutputFrequency = 16000, InputChannels = 1 };
            // Doubling the rate gives each input sample two output slots.
            Assert.Equal(new short[] { 10, 10, 20, 20, 30, 30 }, resampler.Resample(new short[] { 10, 20, 30 }));
        }

        [Fact]
        public void DtmfDetectsEveryKeyItGenerates()
        {
            Dtmf dtmf = new Dtmf();
            Assert.True(dtmf.Init());
            byte[] silence = new byte[3200];
            // Covers all sixteen keys of the DTMF grid, including A to D, each tone followed by
            // the same run of silence.
            foreach (char key in "0123456789*#ABCD")
                Assert.Equal(key.ToString(), dtmf.Detect(dtmf.Generate(key, 200, 0).Concat(silence).ToArray()));
        }

        [Fact]
        public void DtmfTakesAnOddNumberOfBytes()
        {
            Dtmf dtmf = new Dtmf();
            Assert.True(dtmf.Init());
            // 3201 bytes of silence make the total length odd, and the key must still be found.
            Assert.Equal("5", dtmf.Detect(dtmf.Generate('5', 200, 0).Concat(new byte[3201]).ToArray()));
        }

        [Fact]
        public void DtmfFindsNoKeyInSilence()
        {
            Dtmf dtmf = new Dtmf();
            Assert.True(dtmf.Init());
            // Pure silence yields the empty string rather than null.
            Assert.Equal("", dtmf.Detect(new byte[3200]));
        }

        [Fact]
        public void MuLawPacketsCarryPayloadType0AndOneTimestampTickPerSample()
        {
            SpeechEncoder encoder = new SpeechEncoder();
            encoder.Codec = SpeechCodec.G711U;
            Assert.True(encoder.Init());
            RTPPacket[] packets = encoder.EncodeToPackets(new byte[6000]).ToArray();  // 3000 samples

            // G.711 codes one byte per sample, so 3000 samples split into packets of at most 1400
            // bytes: 1400, 1400 and 200.
            Assert.Equal(new[] { 1400, 1400, 200 }, packets.Select(p => p.DataPointer.Length));
            // Payload type 0 is PCMU in the RTP audio/video profile.
            Assert.All(packets, p => Assert.Equal(0, p.PayloadType));
            // The timestamp advances by the sample count of the previous packet, one tick per
            // sample.
            Assert.Equal(packets[0].Timestamp + 1400, packets[1].Timestamp);
            Assert.Equal(packets[1].Timestamp + 1400, packets[2].Timestamp);
        }

        [Fact]
        public void PcmSourceFeedsQueuedSamplesInOrderUntilClosed()
        {
            MediaStreamDescription audio = new MediaStreamDescription(MediaStreamType.Audio, new Dictionary<MediaStreamAttributeKeys, string>());
            PCMMediaStreamSource source = new PCMMediaStreamSource(new Dictionary<MediaSourceAttributesKeys, string>(),
                new List<MediaStreamDescription> { audio }, 100);
            // Three one-byte samples, valued 1, 2 and 3, are reported before the element is given
            // the source.
            for (byte i = 1; i <= 3; i++)
                source.ReportSample(this, new MediaStreamSample(audio, new MemoryStream(new[] { i }), 0, 1, i, null));

            MediaElement sound = new MediaElement();
            sound.SetSource(source);
            sound.Play();
            // Samples arrive on another thread, so the loop polls every 20 ms for up to 10 seconds
            // rather than asserting at once.
            DateTime end = DateTime.Now.AddSeconds(10);
            while (sound.SampleCount(MediaStreamType.Audio) < 3 && DateTime.Now < end)
                Thread.Sleep(20);
            Assert.Equal(3, sound.SampleCount(MediaStreamType.Audio));
            // The last sample delivered is the third one, so the queuing order was kept.
            Assert.Equal(new byte[] { 3 }, sound.LastSample(MediaStreamType.Audio));

            // a new source closes this one: its feeding thread ends
            Thread feeder = (Thread)typeof(PCMMediaStreamSource).GetField("MediaStreamSourceThread",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(source);
            // A source with no stream descriptions is enough to replace the first one.
            sound.SetSource(new PCMMediaStreamSource(new Dictionary<MediaSourceAttributesKeys, string>(), new List<MediaStreamDescription>(), 100));
            // Join returns false if the feeding thread is still running after 5 seconds.
            Assert.True(feeder.Join(5000));
        }
    }
}
