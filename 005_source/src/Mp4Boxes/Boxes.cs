/*
 * Declares ISO base media boxes and a per-sample record. Each box with fields writes them into a
 * fresh BoxWriter, joins that writer with the content passed in through AppendTo, and hands the
 * writer to Box.Write. The boxes that have no override carry only their type.
 */
namespace Mp4Boxes {
    
    
    internal sealed class MdiaBox : App.Boxes.Box {
        
        public MdiaBox() : 
                base(IsoMedia.BoxTypes.mdia) {
        }
    }
    
    internal sealed class DurationBox : App.Boxes.Box {
        
        public ulong Value;
        
        /// <summary>
        /// Writes Value as one unsigned 64-bit number before the base class builds the box.
        /// </summary>
        public override Containers.BoxWriter Write(Containers.BoxWriter content) {
            Containers.BoxWriter writer = new Containers.BoxWriter();
            writer.WriteUInt64(Value);
            writer.AppendTo(content);
            return base.Write(writer);
        }
    }
    
    internal sealed class RtpMapBox : App.Boxes.Box {
        
        public uint PayloadID;
        
        public byte Count;
        
        public string RtpMapString;
        
        /// <summary>
        /// Writes the 32-bit PayloadID, then one byte holding Utf8Length of RtpMapString, then the
        /// string itself, null-terminated.
        /// </summary>
        public override Containers.BoxWriter Write(Containers.BoxWriter content) {
            Containers.BoxWriter writer = new Containers.BoxWriter();
            writer.WriteUInt32(PayloadID);
            writer.WriteByte(((byte)(Codec.Dsp.FourCcUtil.Utf8Length(RtpMapString))));
            writer.WriteNullTerminatedUtf8(RtpMapString);
            writer.AppendTo(content);
            return base.Write(writer);
        }
    }
    
    internal sealed class BitrateBox : App.Boxes.Box {
        
        public uint Period;
        
        public uint Bytes;
        
        /// <summary>
        /// Writes Period and then Bytes, each as an unsigned 32-bit number.
        /// </summary>
        public override Containers.BoxWriter Write(Containers.BoxWriter content) {
            Containers.BoxWriter writer = new Containers.BoxWriter();
            writer.WriteUInt32(Period);
            writer.WriteUInt32(Bytes);
            writer.AppendTo(content);
            return base.Write(writer);
        }
    }
    
    internal sealed class MdatBox : App.Boxes.Box {
        
        public byte[] Data;
        
        public MdatBox() : 
                base(IsoMedia.BoxTypes.mdat) {
        }
    }
    
    /// <summary>
    /// Duration, size, flags and composition time offset of one sample, each an unsigned 32-bit
    /// value.
    /// </summary>
    internal sealed class SampleEntry {
        
        public uint SampleDuration;
        
        public uint SampleSize;
        
        public uint SampleFlags;
        
        public uint SampleCompositionTimeOffset;
    }
    
    internal sealed class ValueBox : App.Boxes.Box {
        
        public uint Value;
        
        /// <summary>
        /// Writes Value as one unsigned 32-bit number before the base class builds the box.
        /// </summary>
        public override Containers.BoxWriter Write(Containers.BoxWriter content) {
            Containers.BoxWriter writer = new Containers.BoxWriter();
            writer.WriteUInt32(Value);
            writer.AppendTo(content);
            return base.Write(writer);
        }
    }
}
