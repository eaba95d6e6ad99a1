/*
 * Converts 16-bit PCM between byte buffers and sample arrays, and changes its channel count and
 * sample rate, guided by the four format fields on the instance. ToShortArray turns bytes into
 * shorts. ExtractChannel or StereoToMono reduce stereo to one channel, Resample changes the rate,
 * and ToByteArray turns samples back into bytes. The channel and rate methods compare these fields
 * instead of inspecting the data, so the fields must describe the buffer passed in.
 */
using System;

namespace EvtaFen.Audio
{
    public class Resampler
    {
        public double InputFrequency = 44100.0;
        public int InputChannels = 2;
        public double OutputFrequency = 8000.0;
        public int OutputChannels = 1;

        public enum ResampleChannelSelection
        {
            Left = 0,
            Right = 1
        }

        /// <summary>
        /// Assembles each byte pair in host byte order, so on a little-endian machine the bytes
        /// 0x34,0x12 give 0x1234; an odd trailing byte is dropped by both the Count/2 size and the
        /// loop bound.
        /// </summary>
        public short[] ToShortArray(ArraySegment<byte> Input)
        {
            var samples = new short[Input.Count / 2];

            var sampleIndex = 0;
            var Littleendian = BitConverter.IsLittleEndian;

            for (var i = Input.Offset; i + 1 < Input.Offset + Input.Count; i += 2)
            {
                ushort sample;

                if (Littleendian)
                {
                    sample = Input.Array[i + 1];
                    sample <<= 8;
                    sample += Input.Array[i];
                }
                else
                {
                    sample = Input.Array[i];
                    sample <<= 8;
                    sample += Input.Array[i + 1];
                }
                samples[sampleIndex++] = (short)sample;
            }
            return (samples);
        }
        public ArraySegment<short> ToShortArraySegment(ArraySegment<byte> Input)
        {
            return new ArraySegment<short>(ToShortArray(Input));
        }
        /// <summary>
        /// Reverses ToShortArray in the same host byte order, reading only the segment's Count
        /// samples from its Offset.
        /// </summary>
        public byte[] ToByteArray(ArraySegment<short> Input)
        {
            var convertedBuffer = new byte[Input.Count * 2];
            var isLittleEndian = BitConverter.IsLittleEndian;
            var convertedBufferIndex = 0;

            for (int i = 0; i < Input.Count; i++)
            {
                var val = Input.Array[Input.Offset + i];

                if (isLittleEndian)
                {
                    convertedBuffer[convertedBufferIndex++] = (byte)(val & 0xff);
                    convertedBuffer[convertedBufferIndex++] = (byte)(val >> 8);
                }
                else
                {
                    convertedBuffer[convertedBufferIndex++] = (byte)(val >> 8);
                    convertedBuffer[convertedBufferIndex++] = (byte)(val & 0xff);
                }
            }
            return convertedBuffer;
        }
        public ArraySegment<byte> ToByteArraySegment(ArraySegment<short> Input)
        {
            return new ArraySegment<byte>(ToByteArray(Input));
        }

        /// <summary>
        /// For interleaved L,R samples, Left keeps the even indices and Right the odd ones, halving
        /// the length: {1,2,3,4} gives {1,3} or {2,4}.
        /// </summary>
        public short[] ExtractChannel(short[] InputBuffer, ResampleChannelSelection ChannelSelect = ResampleChannelSelection.Left)
        {
            short[] buf;
            if (InputChannels == OutputChannels)
            {
                return InputBuffer;
            }
            else
            {
                buf = new short[InputBuffer.Length / 2];
                var bf = 0;
                for (int i = 0; i < InputBuffer.Length;)
                {
                    if (ChannelSelect == ResampleChannelSelection.Right)
                    {
                        i++;
                    }
                    buf[bf++] = InputBuffer[i++];
                    if (ChannelSelect == ResampleChannelSelection.Left)
                    {
                        i++;
                    }
                }
            }
            return buf;
        }
        public short[] StereoToMono(short[] InputBuffer)
        {
            short[] buf;
            if (InputChannels == OutputChannels)
            {
                return InputBuffer;
            }
            else
            {
                buf = new short[InputBuffer.Length / 2];
                var bf = 0;
                for (int i = 0; i < InputBuffer.Length;)
                {
                    // The sum is computed as int, so two shorts cannot overflow before the
                    // arithmetic shift halves it; the shift rounds down, so -1 and -2 give -2.
                    buf[bf++] = (short)((InputBuffer[i++] + InputBuffer[i++]) >> 1);
                }
            }
            return buf;
        }

        public short[] Resample(short[] InputBuffer)
        {
            short[] tempBuffer;

            if (InputFrequency == OutputFrequency)
            {
                return InputBuffer;
            }
            else
            {
                double speedRatio = OutputFrequency / InputFrequency;
                // The accumulator holds how many output copies the current input sample is owed.
                // At 1 or more it emits one and subtracts 1; otherwise it adds the ratio and moves
                // to the next input. At 8000/44100≈0.181 it first reaches 1.088 at input index 5,
                // so roughly one sample in five or six is kept; at ratio 2 each input is written
                // twice.
                double buffer = speedRatio;

                tempBuffer = new short[(int)(InputBuffer.Length * speedRatio)];
                int Inptr = 0;
                int tptr = 0;
                while (Inptr < InputBuffer.Length)
                {
                    // The tptr bound stops writing once the output array is full; that array's
                    // length is the input length times the ratio, truncated.
                    if (buffer >= 1 && tptr < tempBuffer.Length)
                    {
                        tempBuffer[tptr++] = InputBuffer[Inptr];
                        buffer--;
                    }
                    else
                    {
                        buffer += speedRatio;
                        Inptr++;
                    }
                }
            }
            return tempBuffer;
        }
    }
}
