/*
 * Encodes PCM bytes with G.711 mu-law or A-law and, through the base class, splits the result into
 * RTP packets. Setting Codec fixes the sample rate and RTP payload type, and Init then creates the
 * encoding engine. Encode or EncodeToPackets work only after both steps. The packet numbering
 * state lives in SpeechEncoderBase and continues across calls.
 */
using System;
using System.Collections.Generic;
using EvtaFen.Protocols.Streaming.Rtp;

namespace EvtaFen.Audio
{
    public class SpeechEncoder : SpeechEncoderBase
    {
        private SpeechCodec RtpCodec;
        private NalUnits.CodecEngine g711 = null;

        public int SampleFrequency = 8000;



        public SpeechEncoder()
        {
            NalUnits.Bootstrap.Initialize();
        }

        public SpeechCodec Codec
        {
            get { return RtpCodec; }
            set
            {
                RtpCodec = value;
                // 0 and 8 are the static RTP payload types for mu-law and A-law G.711; the base
                // class copies the value into every packet it builds.
                switch (RtpCodec)
                {
                    case SpeechCodec.G711U: SampleFrequency = 8000; PayloadType = 0; break;
                    case SpeechCodec.G711A: SampleFrequency = 8000; PayloadType = 8; break;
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
                    return true;

            }
            return (false);
        }

        public IEnumerable<RTPPacket> EncodeToPackets(byte[] Buffer)
        {
            return (EncodeToPackets(new ArraySegment<byte>(Buffer)));
        }
        public IEnumerable<RTPPacket> EncodeToPackets(ArraySegment<byte> Buffer)
        {
            var encoded = Encode(Buffer);
            return (CreatePCMPackets(new ArraySegment<byte>(encoded), SampleFrequency));
        }

        public byte[] Encode(byte[] buffer)
        {
            return Encode(new ArraySegment<byte>(buffer));
        }
        /// <summary>
        /// Only the segment's range from Offset for Count bytes is passed to the engine; codecs
        /// other than the G.711 pair return null.
        /// </summary>
        public byte[] Encode(ArraySegment<byte> buffer)
        {
            switch (Codec)
            {
                case SpeechCodec.G711U: return g711.MuLawEncode(buffer.Array, buffer.Offset, buffer.Count);
                case SpeechCodec.G711A: return g711.ALawEncode(buffer.Array, buffer.Offset, buffer.Count);
                default: return null;
            }
        }
    }
}
