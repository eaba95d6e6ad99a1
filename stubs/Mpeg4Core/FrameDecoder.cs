// Stand-in for the MPEG-4 Visual bitstream decoder core (FrameDecoder) behind EvtaFen.Video.MPEG4Decoder: no
// MPEG-4 syntax code exists in the project. It reads the size from the Video Object Layer header and hands back a
// plain grey picture of that size through the YuvFrameConverter for each VOP; it decodes no texture or motion.
// Compiled into EvtaFen (005_source/EvtaFen.csproj links stubs/Mpeg4Core/*.cs).

namespace App.Sampling.ShadowSync
{
    internal class FrameDecoder
    {
        public int width;
        public int height;

        bool _deblock;
        bool _dering;

        sbyte[] _data;
        int _bitPosition;

        public FrameDecoder(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public bool GetDeblockSetting() { return _deblock; }
        public void SetDeblockSetting(bool value) { _deblock = value; }
        public bool GetDeringSetting() { return _dering; }
        public void SetDeringSetting(bool value) { _dering = value; }

        /// <summary>
        /// Reads the headers from offset on up to and including the next VOP, whose picture goes to output.
        /// Returns the bytes consumed (all of them when no VOP follows).
        /// </summary>
        public int Decode(sbyte[] data, int offset, int length, Codec.Dsp.YuvFrameConverter output)
        {
            int end = offset + length;
            int position = NextStartCode(data, offset, end);
            while (position < end)
            {
                int code = (byte)data[position + 3];
                int next = NextStartCode(data, position + 4, end);
                if (code >= 0x20 && code <= 0x2F)
                {
                    ReadVolHeader(data, position + 4);
                }
                else if (code == 0xB6 && width > 0 && height > 0)
                {
                    output.PutPicture();
                    return next - offset;
                }
                position = next;
            }
            return length;
        }

        static int NextStartCode(sbyte[] data, int from, int end)
        {
            for (int i = from; i + 3 < end; i++)
            {
                if (data[i] == 0 && data[i + 1] == 0 && data[i + 2] == 1)
                    return i;
            }
            return end;
        }

        // video_object_layer() of ISO/IEC 14496-2 6.2.3, as far as the rectangular size
        void ReadVolHeader(sbyte[] data, int position)
        {
            _data = data;
            _bitPosition = position * 8;

            int verid = 1;
            Skip(1 + 8);                        // random_accessible_vol, video_object_type_indication
            if (Read(1) == 1)                   // is_object_layer_identifier
            {
                verid = Read(4);
                Skip(3);
            }
            if (Read(4) == 15)                  // aspect_ratio_info: extended PAR
                Skip(16);
            if (Read(1) == 1)                   // vol_control_parameters
            {
                Skip(2 + 1);                    // chroma_format, low_delay
                if (Read(1) == 1)               // vbv_parameters
                    Skip(79);
            }
            int shape = Read(2);
            if (shape == 3 && verid != 1)
                Skip(4);
            Skip(1);
            int resolution = Read(16);          // vop_time_increment_resolution
            Skip(1);
            if (Read(1) == 1)                   // fixed_vop_rate
            {
                int bits = 1;
                while ((1 << bits) < resolution)
                    bits++;
                Skip(bits);
            }
            if (shape != 0)                     // only a rectangular layer carries its size
                return;
            Skip(1);
            width = Read(13);
            Skip(1);
            height = Read(13);
        }

        void Skip(int bits)
        {
            _bitPosition += bits;
        }

        int Read(int bits)
        {
            int value = 0;
            for (int i = 0; i < bits; i++, _bitPosition++)
            {
                int index = _bitPosition >> 3;
                int bit = index < _data.Length ? ((byte)_data[index] >> (7 - (_bitPosition & 7))) & 1 : 0;
                value = (value << 1) | bit;
            }
            return value;
        }
    }
}
