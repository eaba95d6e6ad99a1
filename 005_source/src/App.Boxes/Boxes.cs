/*
 * Box payload serializers: each Write builds a fresh BoxWriter, writes its own fields in a fixed
 * order, appends the caller's inner writer after those fields, and passes the combined writer to
 * base.Write. As a result, a box's own fields always come before any nested content. The order of
 * the write calls is the byte order on the wire, so reordering them changes the output.
 */
using System.Linq;
using Containers;
using App.Boxes;
using Mp4.MediaHeaders;

namespace App.Compression.Motion
{
    internal sealed partial class LanguageBox : FullBox
    {
        public override BoxWriter Write(BoxWriter inner)
        {
            var writer = new BoxWriter();
            // The 16-bit language value comes before the notice string; for example, Notice "ab"
            // gives 2 + 3 bytes of payload (two characters plus the terminator) ahead of the inner
            // content.
            writer.WriteUInt16(this.Language);
            writer.WriteNullTerminatedUtf8(this.Notice);
            writer.AppendTo(inner);
            return base.Write(writer);
        }
    }
}

namespace App.Metadata.Names
{
    internal sealed partial class NameBox : IDataEntryBox
    {
        public override BoxWriter Write(BoxWriter inner)
        {
            var writer = new BoxWriter();
            // Both strings are null-terminated, so a reader separates them at the first zero byte;
            // an empty Name still writes one zero byte.
            writer.WriteNullTerminatedUtf8(this.Name);
            writer.WriteNullTerminatedUtf8(this.Location);
            writer.AppendTo(inner);
            return base.Write(writer);
        }
    }
}

namespace App.Sampling.ShadowSync
{
    #region 'stsz' Sample Size Box
    internal sealed partial class SampleSizeBox : FullBox
    {
        public override BoxWriter Write(BoxWriter inner)
        {
            var writer = new BoxWriter();
            // This constant zero fills the fixed sample-size field, which in 'stsz' signals that a
            // per-sample list follows. For SampleNumbers {5, 7} the payload is 0, 2, 5, 7: four
            // 32-bit values, 16 bytes.
            writer.WriteUInt32(0u);
            writer.WriteUInt32((uint)this.SampleNumbers.LongCount());
            foreach (uint sampleNumber in this.SampleNumbers)
            {
                writer.WriteUInt32(sampleNumber);
            }
            writer.AppendTo(inner);
            return base.Write(writer);
        }
    }
    #endregion
}

namespace App.Sampling.CompositionOffsets
{
    #region 'ctts' Composition Offset Box
    internal sealed partial class CompositionOffsetBox : FullBox
    {
        public override BoxWriter Write(BoxWriter inner)
        {
            var writer = new BoxWriter();
            // The count comes before the pairs so a reader knows how many eight-byte entries to
            // read.
            writer.WriteUInt32((uint)this.CompositionOffsetEntries.LongCount());
            foreach (SampleTableEntry entry in this.CompositionOffsetEntries)
            {
                writer.WriteUInt32(entry.SampleCount);
                writer.WriteUInt32(entry.SampleOffset);
            }
            writer.AppendTo(inner);
            return base.Write(writer);
        }
    }
    #endregion
}

namespace App.Boxes
{
    internal sealed partial class BitrateBox : FullBox
    {
        public override BoxWriter Write(BoxWriter inner)
        {
            var writer = new BoxWriter();
            // Two 16-bit fields and three 32-bit fields give a fixed 16-byte payload, and the last
            // field is always zero.
            writer.WriteUInt16(this.MaxPduSize);
            writer.WriteUInt16(this.AvgPduSize);
            writer.WriteUInt32(this.MaxBitrate);
            writer.WriteUInt32(this.AvgBitrate);
            writer.WriteUInt32(0u);
            writer.AppendTo(inner);
            return base.Write(writer);
        }
    }
}

namespace App.Sampling.SyncSamples
{
    #region 'stss' Sync Sample Box
    internal sealed partial class SyncSampleBox : FullBox
    {
        public override BoxWriter Write(BoxWriter inner)
        {
            var writer = new BoxWriter();
            // When asc is null nothing is written here, so only the inner content reaches
            // base.Write.
            if (this.asc != null)
            {
                writer.WriteBytes(this.asc);
            }
            writer.AppendTo(inner);
            return base.Write(writer);
        }
    }
    #endregion
}

namespace App.Sampling.ShadowSync
{
    #region 'stsh' Shadow Sync Sample Box
    internal sealed partial class ShadowSyncBox : FullBox
    {
        public override BoxWriter Write(BoxWriter inner)
        {
            var writer = new BoxWriter();
            // After the count, each entry adds a pair of 32-bit numbers: the shadowed sample
            // number, then the sync sample number.
            writer.WriteUInt32((uint)this.ShadowSyncSampleEntries.LongCount());
            foreach (ShadowSyncEntry entry in this.ShadowSyncSampleEntries)
            {
                writer.WriteUInt32(entry.ShadowedSampleNumber);
                writer.WriteUInt32(entry.SyncSampleNumber);
            }
            writer.AppendTo(inner);
            return base.Write(writer);
        }
    }
    #endregion
}
