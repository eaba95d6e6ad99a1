/*
 * Decodes G.711 payloads in the mu-law or A-law variant chosen through Codec, using an engine that
 * Init creates. Codec must be set and Init called before Decode.
 */
namespace EvtaFen.Audio
{
    public class SpeechDecoder
    {
        private SpeechCodec RtpCodec;
        private NalUnits.CodecEngine g711;

        public int SampleFrequency = 8000;

        public SpeechDecoder()
        {
            NalUnits.Bootstrap.Initialize();
        }

        public SpeechCodec Codec
        {
            get { return RtpCodec; }
            set
            {
                RtpCodec = value;
                // Only the two G.711 values reset SampleFrequency to 8000; any other codec leaves
                // the previous value in place.
                switch (RtpCodec)
                {
                    case SpeechCodec.G711U: SampleFrequency = 8000; break;
                    case SpeechCodec.G711A: SampleFrequency = 8000; break;
                    default: break;
                }
            }
        }
        public bool Init()
        {
            switch (Codec)
            {
                case SpeechCodec.G711A:
                case SpeechCodec.G711U:
                    g711 = new NalUnits.CodecEngine();
                    return (true);
            }
            return (false);
        }

        public byte[] Decode(byte[] buffer)
        {
            switch (Codec)
            {
                case SpeechCodec.G711U: return g711.MuLawDecode(buffer, 0, buffer.Length);
                case SpeechCodec.G711A: return g711.ALawDecode(buffer, 0, buffer.Length);
                // Codecs other than the two G.711 variants yield null rather than throwing.
                default: return null;
            }
        }
    }
}
