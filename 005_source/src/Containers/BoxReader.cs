using System.IO;

namespace Containers
{
    /// <summary>
    /// Reads sample data back from the stream a track was written to.
    /// </summary>
    internal sealed class BoxReader
    {
        public Stream stream;

        public BoxReader(Stream source)
        {
            stream = source;
        }

        public byte[] ReadAt(long offset, uint size)
        {
            byte[] data = new byte[size];
            stream.Seek(offset, SeekOrigin.Begin);
            int read = 0;
            while (read < size)
            {
                int count = stream.Read(data, read, (int)size - read);
                if (count <= 0)
                    break;
                read += count;
            }
            return data;
        }
    }
}
