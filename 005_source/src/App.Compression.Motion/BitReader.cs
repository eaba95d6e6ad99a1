using System;

namespace App.Compression.Motion
{
    /// <summary>
    /// An H.263 bitstream in a byte buffer, most significant bit of each byte first: the encoder writes a picture
    /// into it with PutBits, the decoder reads one from it (PeekBits, GetBits, SkipBits); bitstream holds the bytes.
    /// The position is a byte (GetPosition) and the bits of it already read (GetBitPosition, 0-8; BitsLeft is the
    /// rest). Bits past the end read as 0.
    /// </summary>
    internal sealed class BitReader
    {
        public byte[] bitstream;
        private int _position;
        private int _bitOffset;
        private int _length;
        private int _mark;

        /// <summary>Non-zero: the decoder gives up a picture at its first error instead of looking for the next
        /// GOB.</summary>
        public int stopOnErr;

        public BitReader(byte[] buffer)
        {
            bitstream = buffer;
            _length = buffer.Length;
        }

        /// <summary>
        /// The next <paramref name="count"/> bits (up to 32), the first in the highest place, without reading them.
        /// </summary>
        public uint PeekBits(int count)
        {
            long bit = (long)_position * 8 + _bitOffset;
            uint value = 0;
            for (int i = 0; i < count; i++, bit++)
            {
                int index = (int)(bit >> 3);
                uint b = index < _length ? (uint)(bitstream[index] >> (7 - (int)(bit & 7))) & 1u : 0u;
                value = (value << 1) | b;
            }
            return value;
        }

        public void SkipBits(int count)
        {
            long bit = (long)_position * 8 + _bitOffset + count;
            _position = (int)(bit >> 3);
            _bitOffset = (int)(bit & 7);
        }

        public void FlushBits(int count)
        {
            SkipBits(count);
        }

        public uint GetBits(int count)
        {
            uint value = PeekBits(count);
            SkipBits(count);
            return value;
        }

        public uint ReadBits(int count)
        {
            return GetBits(count);
        }

        public uint GetBit()
        {
            return GetBits(1);
        }

        public uint ReadBit()
        {
            return GetBits(1);
        }

        /// <summary>Bits of the current byte already read (8: all of it, the next byte not begun).</summary>
        public int GetBitPosition()
        {
            return _bitOffset;
        }

        public void SetBitPosition(int bits)
        {
            _bitOffset = bits;
        }

        /// <summary>Bits of the current byte not yet read (8 on a byte boundary).</summary>
        public int BitsLeft()
        {
            return 8 - _bitOffset;
        }

        public int GetBitsInByte()
        {
            return 8 - _bitOffset;
        }

        public void SetBitsLeft(int bits)
        {
            _bitOffset = 8 - bits;
        }

        public void SetPosition(int position)
        {
            _position = position;
        }

        /// <summary>Goes to the start of byte <paramref name="position"/>.</summary>
        public void Seek(int position)
        {
            _position = position;
            _bitOffset = 0;
        }

        public int GetBytePosition()
        {
            return _position;
        }

        public void SetBytePosition(int position)
        {
            _position = position;
        }

        public int GetBytesLeft()
        {
            return _position < _length ? _length - _position : 0;
        }

        /// <summary>Remembers a position (the start of the picture being decoded).</summary>
        public void SetMark(int position)
        {
            _mark = position;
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
            _length = Math.Max(_length, _position + (_bitOffset != 0 ? 1 : 0));
        }

        /// <summary>
        /// Starts again at the beginning of the buffer, with nothing written.
        /// </summary>
        public void Reset()
        {
            _position = 0;
            _bitOffset = 0;
            _length = 0;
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

        /// <summary>Bytes of the bitstream: all of a buffer handed in to be read, those written since Reset.</summary>
        public int GetLength()
        {
            return _length;
        }

        public int GetCapacity()
        {
            return bitstream.Length;
        }
    }
}
