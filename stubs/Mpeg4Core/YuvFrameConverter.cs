// Stand-in for the YUV output stage (YuvFrameConverter) of the MPEG-4 decoder core behind EvtaFen.Video.MPEG4Decoder:
// holds one picture of its size as YV12 (Y, then V, then U) and, for the RGB formats, as packed pixels. The
// FrameDecoder stand-in puts a plain grey picture into it for each VOP. Compiled into EvtaFen.

using EvtaFen.Video;

namespace Codec.Dsp
{
    internal class YuvFrameConverter
    {
        public OutputProviderFormat outputFormat;
        public byte[] yuvOutput;

        int _width;
        int _height;
        int _rowPitch;

        public YuvFrameConverter(int width, int height)
        {
            _width = width;
            _height = height;
            yuvOutput = new byte[width * height * 3 / 2];
        }

        /// <summary>
        /// Bytes per row of the last picture, 0 while none has come.
        /// </summary>
        public int GetRowPitch()
        {
            return _rowPitch;
        }

        public int[] GetPixels()
        {
            int[] pixels = new int[_width * _height];
            for (int i = 0; i < pixels.Length; i++)
            {
                int y = yuvOutput[i];
                pixels[i] = y | (y << 8) | (y << 16);
            }
            return pixels;
        }

        internal void PutPicture()
        {
            for (int i = 0; i < yuvOutput.Length; i++)
                yuvOutput[i] = 0x80;
            _rowPitch = _width;
        }
    }
}
