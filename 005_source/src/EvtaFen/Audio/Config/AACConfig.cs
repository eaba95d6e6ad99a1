/*
 * Parses a two-byte AAC AudioSpecificConfig into sample rate, channel count, profile name and
 * frame size. It derives the time step per frame and fills an AACWaveFormat that carries the raw
 * config word. ExpandAU separately splits a packet that begins with an AU header section into its
 * access units, using fixed 13-bit size and 3-bit index fields.
 */
using System;
using System.Collections.Generic;

using EvtaFen.Config.ExtensionMethods;
using EvtaFen.Diagnostics;

namespace EvtaFen.Audio.Config
{
    public class AACConfig
    {
        /// <summary>
        /// Frequency of the played audio
        /// </summary>
        public int Frequency;
        /// <summary>
        /// Numbers of audiochannels
        /// </summary>
        public short Channels;
        /// <summary>
        /// Which profile is used
        /// </summary>
        public string Profile;
        /// <summary>
        /// FrameSize which define number of samples per AAC Frame
        /// </summary>
        public int FrameSize;
        /// <summary>
        /// The duration of the Samples which is at:
        /// 22050 Hz = 46.439909297052154195011337868481 ms
        /// 24000 Hz = 42.666666666666666666666666666667 ms
        /// 32000 Hz = 32.000000000000000000000000000000 ms
        /// 44100 Hz = 23.219954648526077097505668934240 ms
        /// 48000 Hz = 21.333333333333333333333333333333 ms
        /// </summary>
        public double PtsIncrement;
        /// <summary>
        /// AAC Samplerate depending on stream attributes
        /// </summary>
        private Dictionary<uint, int> SamplingFrequencyIndex;
        /// <summary>
        /// AAC Channelconfiguration depending on stream attributes
        /// </summary>
        private Dictionary<uint, short> ChannelConfiguration;
        /// <summary>
        /// Cachecheck for used ProfileType
        /// </summary>
        private Dictionary<uint, string> ProfileType;
        /// <summary>
        /// WaveFormat for this stream
        /// </summary>
        public AACWaveFormat WaveFormat;
        /// <summary>
        /// Creating the Class with all AAC attributes embed.
        /// </summary>
        public AACConfig(string AudioSpecificConfig)
        {

            // The lookup tables are rebuilt for every instance, and their keys are the raw bit
            // fields read from the config word; a field value missing from a table maps to a
            // sentinel below instead of throwing.
            SamplingFrequencyIndex = new Dictionary<uint, int>();
            ChannelConfiguration = new Dictionary<uint, short>();
            ProfileType = new Dictionary<uint, string>();
            //Samplingfrequency
            SamplingFrequencyIndex[0] = 96000;
            SamplingFrequencyIndex[1] = 88200;
            SamplingFrequencyIndex[2] = 64000;
            SamplingFrequencyIndex[3] = 48000;
            SamplingFrequencyIndex[4] = 44100;
            SamplingFrequencyIndex[5] = 32000;
            SamplingFrequencyIndex[6] = 24000;
            SamplingFrequencyIndex[7] = 22050;
            SamplingFrequencyIndex[8] = 16000;
            SamplingFrequencyIndex[9] = 12000;
            SamplingFrequencyIndex[10] = 11025;
            SamplingFrequencyIndex[11] = 8000;
            SamplingFrequencyIndex[12] = 7350;
            //ChannelConfiguration
            ChannelConfiguration[1] = 1;
            ChannelConfiguration[2] = 2;
            ChannelConfiguration[3] = 3;
            ChannelConfiguration[4] = 4;
            ChannelConfiguration[5] = 5;
            ChannelConfiguration[6] = 6;
            ChannelConfiguration[7] = 7;
            ChannelConfiguration[8] = 8;

            //ProfileType
            ProfileType[1] = "Main";
            ProfileType[2] = "LC";
            ProfileType[3] = "SSR";
            ProfileType[4] = "LTP";
            ProfileType[5] = "SBR";
            // Only the first two bytes are read: a config that decodes to fewer than two bytes
            // throws IndexOutOfRangeException at the next lines, and any extra bytes are ignored.
            byte[] asc = AudioSpecificConfig.ToByteArray();
            UInt16 byte1 = asc[0];
            UInt16 byte2 = asc[1];
            UInt16 config = (UInt16)((byte1 << 8) | (byte2));
            // Fields are read from the top of the 16-bit word: 5 bits profile, 4 bits frequency
            // index, 4 bits channel configuration, then the frame length flag. For bytes 0x12 0x10
            // the word is 0x1210, giving profile 2 (LC), index 4 (44100 Hz), 2 channels and flag 0
            // (1024 samples).
            uint profile = (uint)(config >> 11) & 31;
            uint samplingFrequencyIndex = (uint)(config >> 7) & 15;
            uint channelConfiguration = (uint)(config >> 3) & 15;
            bool frameFlag = (((config >> 2) & 1) == 1) ? true : false;
            this.Frequency = ((SamplingFrequencyIndex.ContainsKey(samplingFrequencyIndex)) ? SamplingFrequencyIndex[samplingFrequencyIndex] : -1);
            this.Channels = (ChannelConfiguration.ContainsKey(channelConfiguration) ? ChannelConfiguration[channelConfiguration] : (short)-1);
            this.Profile = (ProfileType.ContainsKey(profile) ? ProfileType[profile] : "unknown");
            this.FrameSize = (frameFlag) ? 960 : 1024;
            WaveFormat = new AACWaveFormat();
            WaveFormat.Channels = this.Channels;
            WaveFormat.SamplesPerSec = this.Frequency;
            WaveFormat.AverageBytesPerSecond = 0;
            WaveFormat.BlockAlign = 0;
            // The result is in seconds, not milliseconds: 1024 / 44100 ≈ 0.0232. An unknown
            // frequency index leaves Frequency at -1, which makes this increment negative.
            this.PtsIncrement = this.FrameSize / (double)this.Frequency;
            WaveFormat.Config = config;
        }

        /// <summary>
        /// Returns null for a null buffer or one shorter than two bytes. Otherwise it returns a
        /// list, which is empty when the header length is below 16 bits.
        /// </summary>
        public List<byte[]> ExpandAU(byte[] buffer)
        {
            if (buffer == null || buffer.Length < 2)
                return null;

            // first 16 bits is the length of data in bits
            int lenBits = (buffer[0] << 8) | buffer[1];
            // calc length
            int inLen = (lenBits + 7) / 8;

            // hardcoded for now
            int auSize = 13;
            int auIndexLen = 3;

            // Each AU header takes 16 bits, so a header length of 32 bits yields two units, and
            // unit data starts at offset 2 + 4 = 6.
            int auNumber = lenBits / (auSize + auIndexLen);

            List<byte[]> lst = new List<byte[]>();

            int offset = 2 + inLen;
            for (int i = 0; i < auNumber; ++i)
            {
                if (i * 2 + 3 >= buffer.Length)
                    break;

                int b1 = (buffer[i * 2 + 2] << 8);
                int b2 = (buffer[i * 2 + 3]);
                int sizeAndIndex = b1 | b2;
                // Header bytes 0x01 0x08 give 264, and dropping the 3 index bits leaves 33, which
                // is the byte size of this unit.
                sizeAndIndex = sizeAndIndex >> auIndexLen;

                int mask = (1 << auSize) - 1;
                int size = sizeAndIndex & mask;

                // Parsing stops at the first unit whose size would run past the end of the buffer,
                // and the units found so far are returned.
                if (offset > buffer.Length - size)
                    break;

                byte[] nalUnit = new byte[size];
                Array.Copy(buffer, offset, nalUnit, 0, size);

                lst.Add(nalUnit);
                offset += size;
            }

            return lst;
        }
    }
}
