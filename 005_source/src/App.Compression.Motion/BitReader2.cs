using System.IO;

namespace App.Compression.Motion
{
    /// <summary>
    /// Reads the bits of a stream one by one, most significant bit of each byte first. Past the end it reads zeros.
    /// </summary>
    public class BitReader2
    {
        private readonly Stream _stream;
        private int _current;
        private int _bitsLeft;

        public BitReader2(Stream stream)
        {
            _stream = stream;
        }

        public bool ReadBit()
        {
            // A byte is fetched only after all eight bits of the previous one are used.
            if (_bitsLeft == 0)
            {
                _current = _stream.ReadByte();
                if (_current < 0)
                {
                    _current = 0;
                }
                _bitsLeft = 8;
            }
            _bitsLeft--;
            return ((_current >> _bitsLeft) & 1) != 0;
        }

        /// <summary>
        /// The first bit read is the most significant, so bits 1, 0, 1 give 5. If more than 32 bits
        /// are read, the earliest ones shift out.
        /// </summary>
        public int ReadBits(int count)
        {
            int value = 0;
            for (int i = 0; i < count; i++)
            {
                value = (value << 1) | (ReadBit() ? 1 : 0);
            }
            return value;
        }
    }
}
