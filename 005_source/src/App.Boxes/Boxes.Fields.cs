using System.Collections.Generic;
using App.Boxes;

// The fields and constructors of the boxes whose Write halves are in Boxes.cs.

namespace App.Compression.Motion
{
    /// <summary>
    /// 'cprt': language and notice.
    /// </summary>
    internal sealed partial class LanguageBox
    {
        public ushort Language;
        public string Notice;

        public LanguageBox(byte version)
            : base(BoxTypes.cprt, version, 0u)
        {
        }
    }
}

namespace App.Metadata.Names
{
    /// <summary>
    /// 'urn ' data entry: name and location.
    /// </summary>
    internal sealed partial class NameBox
    {
        public string Name;
        public string Location;

        public NameBox(byte version, uint flags)
            : base(BoxTypes.urn, version, flags)
        {
        }
    }
}

namespace App.Sampling.ShadowSync
{
    /// <summary>
    /// 'stsz': the size of each sample (samples numbered from 0).
    /// </summary>
    internal sealed partial class SampleSizeBox
    {
        /// <summary>
        /// One size per sample, indexed by sample number from 0.
        /// </summary>
        public List<uint> EntrySize = new List<uint>();

        public SampleSizeBox(byte version)
            : base(BoxTypes.stsz, version, 0u)
        {
        }

        /// <summary>
        /// Despite its name, this returns EntrySize itself, and Write emits its values as the
        /// per-sample sizes.
        /// </summary>
        public List<uint> SampleNumbers
        {
            get { return EntrySize; }
        }

        public uint GetSampleSize(ulong sampleNumber)
        {
            // The number is cast to int, and an index outside the list throws
            // ArgumentOutOfRangeException.
            return EntrySize[(int)sampleNumber];
        }

        /// <summary>
        /// Where a sample starts in its chunk: the sizes of the samplesBefore samples ahead of it.
        /// </summary>
        public uint GetSampleOffset(ulong sampleNumber, ulong samplesBefore)
        {
            // Sizes [10, 20, 30, 40] with sampleNumber 3 and samplesBefore 2 sum entries 1 and 2
            // to 50. If samplesBefore exceeds sampleNumber, the start wraps to a huge value, the
            // loop is skipped, and 0 is returned.
            uint offset = 0;
            for (ulong i = sampleNumber - samplesBefore; i < sampleNumber; i++)
            {
                offset += EntrySize[(int)i];
            }
            return offset;
        }
    }

    internal sealed partial class ShadowSyncBox
    {
        public List<ShadowSyncEntry> ShadowSyncSampleEntries = new List<ShadowSyncEntry>();

        public ShadowSyncBox(byte version)
            : base(BoxTypes.stsh, version, 0u)
        {
        }
    }

    internal sealed class ShadowSyncEntry
    {
        public uint ShadowedSampleNumber;
        public uint SyncSampleNumber;
    }
}

namespace App.Sampling.CompositionOffsets
{
    internal sealed partial class CompositionOffsetBox
    {
        public List<SampleTableEntry> CompositionOffsetEntries = new List<SampleTableEntry>();

        public CompositionOffsetBox(byte version)
            : base(BoxTypes.ctts, version, 0u)
        {
        }
    }

    internal sealed class SampleTableEntry
    {
        /// <summary>
        /// One run: SampleCount consecutive samples that all share SampleOffset.
        /// </summary>
        public uint SampleCount;
        public uint SampleOffset;
    }
}

namespace App.Boxes
{
    /// <summary>
    /// 'hmhd': PDU sizes and bit rates of a hint track.
    /// </summary>
    internal sealed partial class BitrateBox
    {
        public ushort MaxPduSize;
        public ushort AvgPduSize;
        public uint MaxBitrate;
        public uint AvgBitrate;

        public BitrateBox(byte version)
            : base(BoxTypes.hmhd, version, 0u)
        {
        }
    }
}

namespace App.Sampling.SyncSamples
{
    /// <summary>
    /// 'stss', its table kept as the bytes it writes.
    /// </summary>
    internal sealed partial class SyncSampleBox
    {
        /// <summary>
        /// Written verbatim as the whole payload, so it must already hold the complete table. Null
        /// writes nothing after the header.
        /// </summary>
        public byte[] asc;

        public SyncSampleBox(byte version)
            : base(BoxTypes.stss, version, 0u)
        {
        }
    }
}
