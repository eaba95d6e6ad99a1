using System;

namespace App.Compression.Motion
{
    /// <summary>
    /// An H.263 bitstream in a byte buffer, most significant bit of each byte first: the encoder writes a picture
    /// into it with PutBits, bitstream holds the bytes.
    /// </summary>
    internal sealed class BitReader
    {
        public byte[] bitstream;
        private int _position;
        private int _bitOffset;

        public BitReader(byte[] buffer)
        {
            bitstream = buffer;
        }

        /// <summary>
        /// Writes the low <paramref name="length"/> bits of <paramref name="value"/>, the highest first.
        /// </summary>
        public void PutBits(int value, int length)
        {
            for (int i = length - 1; i >= 0; i--)
            {
                if (_bitOffset == 0)
                {
                    bitstream[_position] = 0;
                }
                bitstream[_position] |= (byte)(((value >> i) & 1) << (7 - _bitOffset));
                if (++_bitOffset == 8)
                {
                    _bitOffset = 0;
                    _position++;
                }
            }
        }

        /// <summary>
        /// Starts again at the beginning of the buffer.
        /// </summary>
        public void Reset()
        {
            _position = 0;
            _bitOffset = 0;
        }

        /// <summary>Whole bytes written.</summary>
        public int ByteCount()
        {
            return _position;
        }

        public int GetByteCount()
        {
            return _position;
        }

        /// <summary>Bits written into the byte after the whole ones.</summary>
        public int BitOffset()
        {
            return _bitOffset;
        }

        public int GetPosition()
        {
            return _position;
        }

        /// <summary>Bytes that hold written bits.</summary>
        public int GetLength()
        {
            return _position + (_bitOffset != 0 ? 1 : 0);
        }

        public int GetCapacity()
        {
            return bitstream.Length;
        }
    }
}
