/*
 * Holds the fields of a wave format header as plain properties. ToHexString writes them as hex in
 * a fixed field order, and ToString gives a readable dump of the same values.
 */
using System;

using EvtaFen.Config.ExtensionMethods;
using System.Globalization;
namespace EvtaFen.Audio.Config
{
    public class WaveFormatExtensible
    {
        public const Int16 WAVE_FORMAT_PCM = 1;

        private Int16 _FormatTag;
        private Int16 _Channels;
        private Int32 _SamplesPerSec;
        private Int32 _AverageBytesPerSecond;
        private Int16 _BlockAlign;
        private Int16 _BitsPerSample;
        /// <summary>
        /// Size is written last by ToHexString. AACWaveFormat sets it to 2, which matches the
        /// two-byte Config it appends.
        /// </summary>
        private Int16 _Size;
        public WaveFormatExtensible()
        {
        }

        public Int16 FormatTag
        {
            get
            {
                return _FormatTag;
            }
            set
            {
                _FormatTag = value;
            }
        }

        public Int16 Channels
        {
            get
            {
                return _Channels;
            }
            set
            {
                _Channels = value;
            }
        }

        public Int32 SamplesPerSec
        {
            get
            {
                return _SamplesPerSec;
            }
            set
            {
                _SamplesPerSec = value;
            }
        }
        public Int32 AverageBytesPerSecond
        {
            get
            {
                return _AverageBytesPerSecond;
            }
            set
            {
                _AverageBytesPerSecond = value;
            }
        }
        public Int16 BlockAlign
        {
            get
            {
                return _BlockAlign;
            }
            set
            {
                _BlockAlign = value;
            }
        }
        public Int16 BitsPerSample
        {
            get
            {
                return _BitsPerSample;
            }
            set
            {
                _BitsPerSample = value;
            }
        }
        public Int16 Size
        {
            get
            {
                return _Size;
            }
            set
            {
                _Size = value;
            }
        }
        /// <summary>
        /// Each field is formatted with as many hex digits as its width, four for Int16 and eight
        /// for Int32, and then passed through ToLittleEndian. The order is tag, channels, rate,
        /// average bytes, block align, bits per sample, size.
        /// </summary>
        public virtual string ToHexString()
        {
            string result = "";
            // Negative Int16 values, such as a channel count of -1, still yield four digits
            // (FFFF), because hex formatting uses the two's complement bits.
            result += string.Format(CultureInfo.InvariantCulture,"{0:X4}", FormatTag).ToLittleEndian();
            result += string.Format(CultureInfo.InvariantCulture,"{0:X4}", Channels).ToLittleEndian();
            // The 32-bit fields use lowercase hex digits while the 16-bit fields use uppercase, so
            // letter case differs between fields. A rate of 44100 formats as 0000ac44 before
            // conversion.
            result += string.Format(CultureInfo.InvariantCulture,"{0:x8}", SamplesPerSec).ToLittleEndian();
            result += string.Format(CultureInfo.InvariantCulture,"{0:x8}", AverageBytesPerSecond).ToLittleEndian();
            result += string.Format(CultureInfo.InvariantCulture,"{0:X4}", BlockAlign).ToLittleEndian();
            result += string.Format(CultureInfo.InvariantCulture,"{0:X4}", BitsPerSample).ToLittleEndian();
            result += string.Format(CultureInfo.InvariantCulture,"{0:X4}", Size).ToLittleEndian();
            return result;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture,"FormatTag:{0} Channels:{1} SamplesPerSec:{2} AverageBytesPerSecond:{3} BlockAlign:{4} BitsPerSample:{5} Size:{6}", FormatTag, Channels, SamplesPerSec, AverageBytesPerSecond, BlockAlign, BitsPerSample, Size);
        }
    }
}
