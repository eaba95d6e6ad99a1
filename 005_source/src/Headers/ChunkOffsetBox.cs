/*
 * Keeps the 'stco' offsets as a list of 32-bit file positions, maps a chunk number to its list
 * slot, and serializes the table as an entry count followed by each offset.
 */
using System.Collections.Generic;
using App.Boxes;
using Containers;

namespace Headers
{
    /// <summary>
    /// 'stco': the file offset of each chunk (chunks numbered from 1).
    /// </summary>
    internal sealed class ChunkOffsetBox : FullBox
    {
        public List<uint> ChunkOffsets = new List<uint>();

        public ChunkOffsetBox(byte version)
            : base(BoxTypes.stco, version, 0)
        {
        }

        public uint GetChunkOffset(uint chunk)
        {
            // Chunk 3 reads ChunkOffsets[2]; chunk 0, or any chunk above Count, throws
            // ArgumentOutOfRangeException.
            return ChunkOffsets[(int)chunk - 1];
        }

        public override BoxWriter Write(BoxWriter content)
        {
            BoxWriter writer = new BoxWriter();
            writer.WriteUInt32((uint)ChunkOffsets.Count);
            foreach (uint offset in ChunkOffsets)
            {
                writer.WriteUInt32(offset);
            }
            writer.AppendTo(content);
            return base.Write(writer);
        }
    }
}
