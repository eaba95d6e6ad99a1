/*
 * Writes MPEG-4 descriptors as nested byte runs. Descriptor.WriteDescriptor takes a payload from a
 * derived descriptor and puts the tag and a size before it, then appends each sub-descriptor in
 * list order. Each sub-descriptor is written recursively with a null payload. A derived descriptor
 * writes its own fields into a fresh writer, appends any payload it was handed, and passes that
 * writer to the base, so its fields come straight after the size.
 */
using System.Collections.Generic;
using Containers;
using Mp4.Types;

namespace Mp4.Types
{
    /// <summary>
    /// Descriptor tags of ISO/IEC 14496-1 that the esds box writes.
    /// </summary>
    internal enum DescriptorTags : byte
    {
        ES_DescrTag = 0x03,
        DecoderConfigDescrTag = 0x04,
        DecoderSpecificInfo = 0x05,
        SLConfigDescrTag = 0x06
    }
}

namespace App.Boxes
{
    /// <summary>
    /// An MPEG-4 descriptor: tag, expandable size, the payload the derived descriptor hands in, then its sub-descriptors.
    /// </summary>
    internal class Descriptor
    {
        public DescriptorTags Tag;
        public List<Descriptor> Descriptors = new List<Descriptor>();

        public Descriptor(DescriptorTags tag)
        {
            Tag = tag;
        }

        public void AddDescriptor(Descriptor descriptor)
        {
            Descriptors.Add(descriptor);
        }

        /// <summary>
        /// Searches only the direct sub-descriptors, not deeper ones, and returns the first one
        /// assignable to T, or null if none matches.
        /// </summary>
        public T GetDescriptor<T>() where T : Descriptor
        {
            foreach (Descriptor descriptor in Descriptors)
            {
                if (descriptor is T)
                    return (T)descriptor;
            }
            return null;
        }

        public virtual BoxWriter WriteDescriptor(BoxWriter payload)
        {
            BoxWriter body = new BoxWriter();
            body.AppendTo(payload);
            foreach (Descriptor descriptor in Descriptors)
            {
                body.AppendTo(descriptor.WriteDescriptor(null));
            }
            BoxWriter writer = new BoxWriter();
            writer.WriteByte((byte)Tag);
            // The size covers the payload and all sub-descriptors, but not the tag byte or the
            // size field itself.
            writer.WriteVariableLength((uint)body.BytesWritten);
            writer.AppendTo(body);
            return writer;
        }
    }

    internal sealed class SlConfigDescriptor : Descriptor
    {
        public byte Predefined;

        public SlConfigDescriptor()
            : base(DescriptorTags.SLConfigDescrTag)
        {
        }

        public override BoxWriter WriteDescriptor(BoxWriter payload)
        {
            BoxWriter writer = new BoxWriter();
            // Predefined goes first, ahead of any payload handed in, so it is the first byte after
            // the size.
            writer.WriteByte(Predefined);
            writer.AppendTo(payload);
            return base.WriteDescriptor(writer);
        }
    }
}

namespace Mp4.Tables
{
    internal sealed class DecoderConfigDescriptor : App.Boxes.Descriptor
    {
        public Mp4.Types.ObjectTypeIndication ObjectTypeIndication;
        public Mp4.Types.StreamTypeCode StreamType;
        public uint BufferSizeDB;
        public uint MaxBitrate;
        public uint AvgBitrate;

        public DecoderConfigDescriptor()
            : base(DescriptorTags.DecoderConfigDescrTag)
        {
        }

        public override BoxWriter WriteDescriptor(BoxWriter payload)
        {
            BoxWriter writer = new BoxWriter();
            writer.WriteByte((byte)ObjectTypeIndication);
            // streamType (6), upStream (1) = 0, reserved (1) = 1
            writer.WriteByte((byte)(((int)StreamType << 2) | 1));
            writer.WriteUInt24(BufferSizeDB);
            writer.WriteUInt32(MaxBitrate);
            writer.WriteUInt32(AvgBitrate);
            // Whatever the caller passes, such as a decoder-specific descriptor's bytes, lands
            // after the two bit-rate fields and before the sub-descriptors.
            writer.AppendTo(payload);
            return base.WriteDescriptor(writer);
        }
    }
}
