/*
 * Builds, queries and serializes the 'stsc' run table. AddChunk expects chunks in increasing order
 * and opens a new row only when samples-per-chunk or the description index differs from the last
 * row. GetChunkEntry walks those rows, and each row covers the chunks up to the next row's
 * FirstChunk. SampleToChunkEntry serves both as a table row and as a lookup result.
 */
using System.Collections.Generic;
using App.Boxes;
using Containers;

namespace Mp4.Tables
{
    /// <summary>
    /// 'stsc': runs of chunks with the same number of samples. GetChunkEntry finds the chunk (1-based) that
    /// holds a sample (0-based) and how many samples of that chunk come before it.
    /// </summary>
    internal sealed class SampleToChunkBox : FullBox
    {
        public List<SampleToChunkEntry> Entries = new List<SampleToChunkEntry>();

        public SampleToChunkBox(byte version)
            : base(BoxTypes.stsc, version, 0)
        {
        }

        public void AddChunk(uint chunk, uint samplesPerChunk, uint sampleDescriptionIndex)
        {
            // A chunk that matches the last row adds nothing: chunks 1 to 3 with 10 samples, then
            // chunk 4 with 7, leave the rows (1, 10) and (4, 7).
            if (Entries.Count > 0
                && Entries[Entries.Count - 1].SamplesPerChunk == samplesPerChunk
                && Entries[Entries.Count - 1].SampleDescriptionIndex == sampleDescriptionIndex)
                return;
            Entries.Add(new SampleToChunkEntry { FirstChunk = chunk, SamplesPerChunk = samplesPerChunk, SampleDescriptionIndex = sampleDescriptionIndex });
        }

        public SampleToChunkEntry GetChunkEntry(ulong sampleNumber)
        {
            ulong firstSample = 0;
            for (int i = 0; i < Entries.Count; i++)
            {
                SampleToChunkEntry entry = Entries[i];
                ulong left = sampleNumber - firstSample;
                // The last row is open-ended. With rows (1, 10) and (4, 7), sample 25 gives chunk
                // 1 + 25 / 10 = 3 at offset 5. Sample 35 passes the first span of 30, leaving 5,
                // so it lands in chunk 4 at offset 5.
                if (i == Entries.Count - 1 || left < (ulong)(Entries[i + 1].FirstChunk - entry.FirstChunk) * entry.SamplesPerChunk)
                {
                    return new SampleToChunkEntry
                    {
                        Chunk = entry.FirstChunk + left / entry.SamplesPerChunk,
                        SampleOffset = left % entry.SamplesPerChunk
                    };
                }
                firstSample += (ulong)(Entries[i + 1].FirstChunk - entry.FirstChunk) * entry.SamplesPerChunk;
            }
            // Reached only when Entries is empty, and returns Chunk 0 and SampleOffset 0.
            return new SampleToChunkEntry();
        }

        public override BoxWriter Write(BoxWriter content)
        {
            BoxWriter writer = new BoxWriter();
            writer.WriteUInt32((uint)Entries.Count);
            foreach (SampleToChunkEntry entry in Entries)
            {
                writer.WriteUInt32(entry.FirstChunk);
                writer.WriteUInt32(entry.SamplesPerChunk);
                writer.WriteUInt32(entry.SampleDescriptionIndex);
            }
            writer.AppendTo(content);
            return base.Write(writer);
        }
    }

    internal sealed class SampleToChunkEntry
    {
        public uint FirstChunk;
        public uint SamplesPerChunk;
        public uint SampleDescriptionIndex;

        /// <summary>
        /// Set only by GetChunkEntry; Write ignores these fields.
        /// </summary>
        public ulong Chunk;
        public ulong SampleOffset;
    }

    /// <summary>
    /// 'minf': the media information container.
    /// </summary>
    internal sealed class SyncSampleBox : Box
    {
        public SyncSampleBox()
            : base(BoxTypes.minf)
        {
        }
    }
}
