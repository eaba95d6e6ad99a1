/*
 * Writes big-endian integers, ASCII and UTF-8 text, and variable-length values to a stream, adding
 * every byte written through its methods to BytesWritten. Wider writes are built from narrower
 * ones down to WriteByte, so the count stays exact. A writer made with the default constructor
 * buffers in memory, so a parent writer can copy a finished child buffer with AppendTo. Finish
 * flushes and closes the stream, so it comes after all writes.
 */
using System.Text;
using System.IO;

namespace Containers
{
    internal sealed class BoxWriter
    {
        /// <summary>
        /// Counts only bytes passed through this class's methods; direct writes to stream are not
        /// included.
        /// </summary>
        public ulong BytesWritten;

        public Stream stream;

        /// <summary>
        /// AppendTo casts the other writer's stream to MemoryStream, so only writers made with this
        /// constructor can be appended.
        /// </summary>
        public BoxWriter()
        {
            stream = new MemoryStream();
        }

        public BoxWriter(Stream target)
        {
            stream = target;
        }

        /// <summary>
        /// After this, the stream is closed, so neither more writes nor an AppendTo that reads this
        /// writer's buffer can follow.
        /// </summary>
        public void Finish()
        {
            stream.Flush();
            stream.Close();
        }

        public void WriteByte(byte value)
        {
            stream.WriteByte(value);
            BytesWritten += 1L;
        }

        /// <summary>
        /// High byte first, so 0x1234 is written as 0x12, 0x34.
        /// </summary>
        public void WriteUInt16(ushort value)
        {
            WriteByte((byte)(value >> 8));
            WriteByte((byte)(value & 0xFFu));
        }

        /// <summary>
        /// Only the low 24 bits are written; bits 24 to 31 are dropped.
        /// </summary>
        public void WriteUInt24(uint value)
        {
            this.WriteUInt16((ushort)(value >> 8));
            WriteByte((byte)(value & 0xFFu));
        }

        public void WriteUInt32(uint value)
        {
            this.WriteUInt16((ushort)(value >> 16));
            this.WriteUInt16((ushort)(value & 0xFFFFu));
        }

        public void WriteUInt64(ulong value)
        {
            this.WriteUInt32((uint)(value >> 32));
            this.WriteUInt32((uint)(value & 0xFFFFFFFFu));
        }

        public void WriteInt16(short value)
        {
            this.WriteUInt16((ushort)value);
        }

        public void WriteInt32(int value)
        {
            this.WriteUInt32((uint)value);
        }

        public void WriteInt64(long value)
        {
            this.WriteUInt64((ulong)value);
        }

        public void WriteBytes(byte[] data)
        {
            stream.Write(data, 0, data.Length);
            BytesWritten += (ulong)data.Length;
        }

        public void WriteRange(byte[] data, int offset, int count)
        {
            stream.Write(data, offset, count);
            BytesWritten += (ulong)count;
        }

        public void WriteUInt16Array(ushort[] values)
        {
            foreach (ushort value in values)
            {
                this.WriteUInt16(value);
            }
        }

        public void WriteUInt32Array(uint[] values)
        {
            foreach (uint value in values)
            {
                this.WriteUInt32(value);
            }
        }

        public void WriteUInt64Array(ulong[] values)
        {
            foreach (ulong value in values)
            {
                this.WriteUInt64(value);
            }
        }

        /// <summary>
        /// Writes the low byte of each of the first length characters, so text must have at least
        /// length characters.
        /// </summary>
        public void WriteAscii(string text, int length)
        {
            for (int i = 0; i < length; i++)
            {
                byte b = (byte)text[i];
                WriteByte(b);
            }
        }

        public void WriteRepeatedByte(int count, byte value)
        {
            for (int i = 0; i < count; i++)
            {
                WriteByte(value);
            }
        }

        public void WriteRepeatedUInt16(int count, ushort value)
        {
            for (int i = 0; i < count; i++)
            {
                this.WriteUInt16(value);
            }
        }

        public void WriteRepeatedUInt32(int count, uint value)
        {
            for (int i = 0; i < count; i++)
            {
                this.WriteUInt32(value);
            }
        }

        /// <summary>
        /// Values up to 0x7F take one byte. Larger values always take four bytes of seven bits
        /// each, high group first, with bit 7 set on the first three. For example, 128 becomes 0x80
        /// 0x80 0x81 0x00. Bits above 28 are lost.
        /// </summary>
        public void WriteVariableLength(uint value)
        {
            if (value <= 0x7F)
            {
                WriteByte((byte)value);
                return;
            }

            for (int group = 3; group >= 0; group--)
            {
                byte b = (byte)((value >> group * 7) & 0x7Fu);
                if (group != 0)
                {
                    b |= 0x80;
                }
                WriteByte(b);
            }
        }

        public void WriteUtf8(string text)
        {
            Encoding encoding = Encoding.UTF8;
            byte[] bytes = encoding.GetBytes(text);
            WriteBytes(bytes);
        }

        public void WriteNullTerminatedUtf8(string text)
        {
            WriteUtf8(text);
            WriteByte(0);
        }

        /// <summary>
        /// Does nothing when other is null or its buffer is empty. Otherwise it copies other's
        /// whole buffer, whatever its position, and adds the buffer's length to this writer's
        /// count.
        /// </summary>
        public void AppendTo(BoxWriter other)
        {
            if (other == null)
            {
                return;
            }

            var buffer = other.stream as MemoryStream;
            if (buffer.Length != 0L)
            {
                this.BytesWritten += (ulong)buffer.Length;
                buffer.WriteTo(stream);
            }
        }
    }
}
