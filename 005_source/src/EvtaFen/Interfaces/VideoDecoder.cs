/*
 * Abstract video decoder. Subclasses implement both Init overloads and both Decode overloads, and
 * each Decode returns its output as a byte array. Width, Height and OutputFormat are settable
 * properties.
 */
using System.IO;
using EvtaFen.Video;

namespace EvtaFen.Interfaces
{
    public abstract class VideoDecoder
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public OutputProviderFormat OutputFormat { get; set; }

        protected VideoDecoder()
        {
        }

        public abstract bool Init();
        public abstract bool Init(byte[] config);
        public abstract byte[] Decode(Stream stream);
        public abstract byte[] Decode(byte[] buffer, int dataLength);
    }
}
