/*
 * Each package must begin with an ADTS header, whose fixed fields are decoded from bytes 1 to 3.
 * With first true, the call returns only the two-byte decoder config, the sampling rate and the
 * channel count, and takes no frame data from that package. Every other call removes the 7- or
 * 9-byte header and copies the payload along with the package's start and end times.
 */
using System;
using EvtaFen.IO.Containers;

namespace App.Sampling.ShadowSync
{
    /// <summary>
    /// Reads ADTS-framed AAC (ISO/IEC 13818-7): the first frame gives the track its AudioSpecificConfig,
    /// sampling frequency and channel configuration; each later frame its raw data without the ADTS header.
    /// </summary>
    internal sealed class AacFrameParser
    {
        private static readonly int[] SamplingFrequencies = { 96000, 88200, 64000, 48000, 44100, 32000, 24000, 22050, 16000, 12000, 11025, 8000, 7350 };

        public AudioTrackInfo ParseFrame(MediaPackage package, bool first)
        {
            byte[] data = package.Buffer;
            AdtsHeader header = new AdtsHeader();
            header.ID = (data[1] >> 3) & 1;
            header.Layer = (data[1] >> 1) & 3;
            header.protection_absent = data[1] & 1;
            header.Profile = (data[2] >> 6) & 3;
            header.sampling_frequency_index = (data[2] >> 2) & 15;
            header.private_bit = (data[2] >> 1) & 1;
            // Channel configuration spans two bytes: the low bit of byte 2 and the top two bits of
            // byte 3.
            header.channel_configuration = ((data[2] & 1) << 2) | (data[3] >> 6);
            header.original_copy = (data[3] >> 5) & 1;
            header.Home = (data[3] >> 4) & 1;

            AudioTrackInfo info = new AudioTrackInfo();
            if (first)
            {
                // AudioSpecificConfig: audioObjectType (5) = profile + 1, samplingFrequencyIndex (4), channelConfiguration (4), 3 bits 0
                int objectType = header.Profile + 1;
                // Profile 1, frequency index 4 and 2 channels give object type 2 and the bytes
                // 0x12, 0x10.
                info.DecSpec = new byte[]
                {
                    (byte)((objectType << 3) | (header.sampling_frequency_index >> 1)),
                    (byte)(((header.sampling_frequency_index & 1) << 7) | (header.channel_configuration << 3))
                };
                // The index selects from the 13 standard rates; for example, 0 gives 96000 and 4
                // gives 44100.
                info.SampleFrequency = SamplingFrequencies[header.sampling_frequency_index];
                info.ChannelConfig = header.channel_configuration;
                return info;
            }

            // The 13-bit frame length spans bytes 3 to 5 and counts the header.
            int frameLength = ((data[3] & 3) << 11) | (data[4] << 3) | (data[5] >> 5);
            // A protection_absent value of 0 means a 2-byte CRC follows, so the header is 9 bytes
            // long.
            int headerLength = header.protection_absent == 1 ? 7 : 9;
            info.frameData = new MediaPackage();
            info.frameData.DataLength = frameLength - headerLength;
            info.frameData.Buffer = new byte[info.frameData.DataLength];
            Array.Copy(data, headerLength, info.frameData.Buffer, 0, info.frameData.DataLength);
            info.frameData.startTime = package.startTime;
            info.frameData.endTime = package.endTime;
            return info;
        }
    }
}
