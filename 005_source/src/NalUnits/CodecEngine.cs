namespace NalUnits
{
    /// <summary>
    /// G.711 (ITU-T) µ-law and A-law to and from 16-bit little-endian PCM.
    /// </summary>
    internal sealed class CodecEngine
    {
        /// <summary>
        /// µ-law decode: one byte in, two PCM bytes out.
        /// </summary>
        public byte[] MuLawDecode(byte[] buffer, int offset, int count)
        {
            byte[] pcm = new byte[count * 2];
            for (int i = 0; i < count; i++)
            {
                // µ-law bytes are stored inverted: after ~, the low nibble is the mantissa, bits
                // 4-6 the segment and bit 7 the sign.
                int u = ~buffer[offset + i];
                // The bias 0x84 (132) is added before the shift and taken off after. Example: byte
                // 0xFF inverts to 0, so (0 + 132) << 0 - 132 = 0.
                int t = (((u & 0x0F) << 3) + 0x84) << ((u & 0x70) >> 4);
                PutSample(pcm, i, (u & 0x80) != 0 ? 0x84 - t : t - 0x84);
            }
            return pcm;
        }

        /// <summary>
        /// A-law decode: one byte in, two PCM bytes out.
        /// </summary>
        public byte[] ALawDecode(byte[] buffer, int offset, int count)
        {
            byte[] pcm = new byte[count * 2];
            for (int i = 0; i < count; i++)
            {
                // A-law flips the even bits with 0x55; bit 7 set afterwards means a positive
                // sample. Example: 0xD5 gives 0x80, segment 0, so t = 8 and the sample is +8.
                int a = buffer[offset + i] ^ 0x55;
                int t = (a & 0x0F) << 4;
                int segment = (a & 0x70) >> 4;
                if (segment == 0)
                    t += 8;
                else
                    t = (t + 0x108) << (segment - 1);
                PutSample(pcm, i, (a & 0x80) != 0 ? t : -t);
            }
            return pcm;
        }

        /// <summary>
        /// µ-law encode: two PCM bytes in, one byte out.
        /// </summary>
        public byte[] MuLawEncode(byte[] buffer, int offset, int count)
        {
            // count is in bytes; an odd last byte is ignored.
            byte[] law = new byte[count / 2];
            for (int i = 0; i < law.Length; i++)
            {
                // Dropping two bits leaves the 14-bit range that the clip at 8159 and the bias
                // 0x21 (33) work in. Example: 0 becomes 33, segment 0, mantissa 0, and 0 ^ 0xFF =
                // 0xFF, which decodes back to 0.
                int pcm = GetSample(buffer, offset, i) >> 2;
                int mask = 0xFF;
                if (pcm < 0)
                {
                    pcm = -pcm;
                    mask = 0x7F;
                }
                if (pcm > 8159)
                    pcm = 8159;
                pcm += 0x21;
                int segment = Segment(pcm >> 6);
                // Reached at the clip: 8159 + 33 = 8192, and 8192 >> 6 = 128 lies in segment 8, so
                // the code with all seven magnitude bits set is written.
                if (segment >= 8)
                    law[i] = (byte)(0x7F ^ mask);
                else
                    law[i] = (byte)(((segment << 4) | ((pcm >> (segment + 1)) & 0x0F)) ^ mask);
            }
            return law;
        }

        /// <summary>
        /// A-law encode: two PCM bytes in, one byte out.
        /// </summary>
        public byte[] ALawEncode(byte[] buffer, int offset, int count)
        {
            byte[] law = new byte[count / 2];
            for (int i = 0; i < law.Length; i++)
            {
                // Negative samples map to -pcm - 1, so -1 and 0 land on the same magnitude.
                // Example: 0 gives segment 0, mantissa 0, and 0 ^ 0xD5 = 0xD5, which decodes to
                // +8.
                int pcm = GetSample(buffer, offset, i) >> 3;
                int mask = 0xD5;
                if (pcm < 0)
                {
                    pcm = -pcm - 1;
                    mask = 0x55;
                }
                int segment = Segment(pcm >> 5);
                if (segment >= 8)
                    law[i] = (byte)(0x7F ^ mask);
                else
                    law[i] = (byte)(((segment << 4) | ((pcm >> (segment < 2 ? 1 : segment)) & 0x0F)) ^ mask);
            }
            return law;
        }

        // number of the 8 segments (doubling in size) that holds value, 8 past the last
        private static int Segment(int value)
        {
            int segment = 0;
            while (value > 0)
            {
                value >>= 1;
                segment++;
            }
            return segment;
        }

        /// <summary>
        /// Little-endian sample at offset + 2 * index; the short cast restores the sign.
        /// </summary>
        private static int GetSample(byte[] buffer, int offset, int index)
        {
            return (short)(buffer[offset + index * 2] | (buffer[offset + index * 2 + 1] << 8));
        }

        /// <summary>
        /// Low byte first; the byte casts keep only the low 16 bits of sample.
        /// </summary>
        private static void PutSample(byte[] pcm, int index, int sample)
        {
            pcm[index * 2] = (byte)sample;
            pcm[index * 2 + 1] = (byte)(sample >> 8);
        }
    }
}
