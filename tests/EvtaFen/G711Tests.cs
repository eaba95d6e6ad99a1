/*
 * Tests of the G.711 codecs through SpeechDecoder and SpeechEncoder: known code-to-sample pairs
 * for µ-law and A-law, clipping at the 16-bit extremes, a round trip over all 256 codes, and the
 * split of encoded speech into RTP packets. The two helpers set the codec and assert that Init
 * succeeds before returning the object.
 */
using System.Linq;
using EvtaFen.Audio;
using EvtaFen.Protocols.Streaming.Rtp;
using Xunit;

namespace Tests.EvtaFen
{
    public class G711Tests
    {
        static SpeechDecoder Decoder(SpeechCodec codec)
        {
            SpeechDecoder decoder = new SpeechDecoder();
            decoder.Codec = codec;
            Assert.True(decoder.Init());
            return decoder;
        }

        static SpeechEncoder Encoder(SpeechCodec codec)
        {
            SpeechEncoder encoder = new SpeechEncoder();
            encoder.Codec = codec;
            Assert.True(encoder.Init());
            return encoder;
        }

        [Fact]
        public void DecodesKnownMuLawAndALawCodesToPcm16()
        {
            // PCM comes out as little-endian 16-bit: µ-law 0xFF and 0x7F give 0, 0x00 gives 0x8284
            // (-32124) and 0x80 gives 0x7D7C (32124).
            Assert.Equal(new byte[] { 0x00, 0x00, 0x84, 0x82, 0x00, 0x00, 0x7C, 0x7D },
                Decoder(SpeechCodec.Law_Mu).Decode(new byte[] { 0xFF, 0x00, 0x7F, 0x80 }));
            // A-law 0xD5 gives 8, and 0x55 gives 0xFFF8, which is -8.
            Assert.Equal(new byte[] { 0x08, 0x00, 0xF8, 0xFF },
                Decoder(SpeechCodec.Law_A).Decode(new byte[] { 0xD5, 0x55 }));
        }

        [Fact]
        public void EncodesSilenceAndClipsTheExtremes()
        {
            byte[] pcm = { 0x00, 0x00, 0xFF, 0x7F, 0x00, 0x80 };   // 0, 32767, -32768
            // The largest positive and negative values map to each law's end codes rather than
            // wrapping.
            Assert.Equal(new byte[] { 0xFF, 0x80, 0x00 }, Encoder(SpeechCodec.G711U).Encode(pcm));
            Assert.Equal(new byte[] { 0xD5, 0xAA, 0x2A }, Encoder(SpeechCodec.G711A).Encode(pcm));
        }

        [Fact]
        public void EveryCodeSurvivesDecodeAndEncode()
        {
            byte[] codes = Enumerable.Range(0, 256).Select(i => (byte)i).ToArray();
            // Every A-law code must come back unchanged after decoding and encoding again.
            Assert.Equal(codes, Encoder(SpeechCodec.G711A).Encode(Decoder(SpeechCodec.G711A).Decode(codes)));

            byte[] mu = Encoder(SpeechCodec.G711U).Encode(Decoder(SpeechCodec.G711U).Decode(codes));
            codes[0x7F] = 0xFF;                                      // µ-law's negative zero comes back as zero
            Assert.Equal(codes, mu);
        }

        [Fact]
        public void SplitsEncodedSpeechIntoRtpPacketsOfTheMtu()
        {
            SpeechEncoder encoder = Encoder(SpeechCodec.G711A);
            encoder.SyncSource = 1234;
            // 3000 bytes of PCM are 1500 samples, encoded to 1500 bytes and split at 1400.
            RTPPacket[] packets = encoder.EncodeToPackets(new byte[3000]).ToArray();

            Assert.Equal(new[] { 1400, 100 }, packets.Select(p => p.DataPointer.Length));
            // 0xD5 is the code the encoder gave for a zero sample above.
            Assert.All(packets[0].DataPointer, b => Assert.Equal(0xD5, b));
            Assert.Equal(packets[0].SequenceNumber + 1, packets[1].SequenceNumber);
            Assert.All(packets, p => Assert.Equal(1234u, p.SSRC));
            // Payload type 8 is PCMA in the RTP audio/video profile.
            Assert.All(packets, p => Assert.Equal(8, p.PayloadType));
        }
    }
}
