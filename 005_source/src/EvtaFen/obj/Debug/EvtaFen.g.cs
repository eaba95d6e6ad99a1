namespace H263Codec {
    
    
    internal sealed class MoovBox : App.Boxes.Box {
        
        public MoovBox() : 
                base(IsoMedia.BoxTypes.moov) {
        }
    }
}
namespace Mp4Boxes {
    
    
    internal sealed class MdiaBox : App.Boxes.Box {
        
        public MdiaBox() : 
                base(IsoMedia.BoxTypes.mdia) {
        }
    }
    
    internal sealed class DurationBox : App.Boxes.Box {
        
        public ulong Value;
        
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
    
    internal sealed class SampleEntry {
        
        public uint SampleDuration;
        
        public uint SampleSize;
        
        public uint SampleFlags;
        
        public uint SampleCompositionTimeOffset;
    }
    
    internal sealed class ValueBox : App.Boxes.Box {
        
        public uint Value;
        
        public override Containers.BoxWriter Write(Containers.BoxWriter content) {
            Containers.BoxWriter writer = new Containers.BoxWriter();
            writer.WriteUInt32(Value);
            writer.AppendTo(content);
            return base.Write(writer);
        }
    }
}
namespace H263Codec2 {
    
    
    /// <summary>
    /// Base video frame.
    /// </summary>
    internal sealed partial class Picture {
        
        public long Time;
        
        public Model.PictureType Type;
        
        public byte[] PlaneY;
        
        public byte[] PlaneCb;
        
        public byte[] PlaneCr;
        
        public byte[] AnchorY;
        
        public byte[] AnchorCb;
        
        public byte[] AnchorCr;
        
        public int AnchorOffsetY;
        
        public int AnchorOffsetCb;
        
        public int AnchorOffsetCr;
        
        public int PredOffsetY;
        
        public int PredOffsetCb;
        
        public int PredOffsetCr;
        
        public byte[] Mid;
        
        public int Imid;
        
        public int StepY;
        
        public int StepCb;
        
        public int StepCr;
        
        public int Width;
        
        public int Height;
        
        public int MbPerRow;
        
        public int MbPerCol;
        
        public Picture(int width, int height) {
            this.MbPerRow = ((width + 15) 
                        / 16);
            this.MbPerCol = ((height + 15) 
                        / 16);
            this.Width = width;
            this.Height = height;
        }
        
        public Picture(int lumaSize, int chromaSize, out bool success) {
            try {
                this.PlaneY = new byte[lumaSize];
                this.PlaneCb = new byte[chromaSize];
                this.PlaneCr = new byte[chromaSize];
                success = true;
            }
            catch (System.Exception) {
                success = false;
            }
        }
        
        public void Allocate() {
            int stride;
            int rows;
            stride = ((this.MbPerRow + (H263Codec.H263Encoder.H263_NUM_EXT_MB * 2)) 
                        << 3);
            rows = ((this.MbPerCol + (H263Codec.H263Encoder.H263_NUM_EXT_MB * 2)) 
                        << 3);
            stride = (stride << 1);
            rows = (rows << 1);
            this.AnchorY = new byte[(stride * rows)];
            this.PlaneY = this.AnchorY;
            this.AnchorOffsetY = 0;
            this.PredOffsetY = ((stride * 16) 
                        + 16);
            this.AnchorCb = new byte[((stride / 2) 
                        * (rows / 2))];
            this.AnchorOffsetCb = 0;
            this.PlaneCb = this.AnchorCb;
            this.PredOffsetCb = (((stride / 2) * 8) 
                        + 8);
            this.AnchorCr = new byte[((stride / 2) 
                        * (rows / 2))];
            this.AnchorOffsetCr = 0;
            this.PlaneCr = this.AnchorCr;
            this.PredOffsetCr = (((stride / 2) * 8) 
                        + 8);
        }
    }
    
    internal sealed class BlockData {
        
        public DctBlock[] block;
        
        public int[] iblock;
    }
    
    internal sealed class H263Options {
        
        public byte ISD;
        
        public byte RPS;
        
        public byte SAC;
        
        public byte UMV;
        
        public byte advIntra;
        
        public byte advPred;
        
        public byte altInterVLC;
        
        public byte deblockFilt;
        
        public byte modQuant;
        
        public byte sliceStruct;
        
        public void CopyFrom(H263Options source) {
            this.UMV = source.UMV;
            this.SAC = source.SAC;
            this.advPred = source.advPred;
            this.advIntra = source.advIntra;
            this.deblockFilt = source.deblockFilt;
            this.sliceStruct = source.sliceStruct;
            this.RPS = source.RPS;
            this.ISD = source.ISD;
            this.altInterVLC = source.altInterVLC;
            this.modQuant = source.modQuant;
        }
        
        public override string ToString() {
            string text = string.Format(App.Metadata.Names.StringTable.GetString(289419330), this.ISD, this.RPS, this.SAC, this.UMV, 
                    this.advIntra, this.advPred, this.altInterVLC, this.deblockFilt, this.modQuant, this.sliceStruct);
            return text;
        }
    }
    
    internal sealed class H263ModeFlags {
        
        public int PBframes;
        
        public int SAC;
        
        public int UMV;
        
        public int advPred;
        
        public int redResUp;
        
        public int resample;
        
        public override string ToString() {
            string text = string.Format(App.Metadata.Names.StringDecoder.Decode(289419303), this.PBframes, this.SAC, this.UMV, this.advPred, 
                    this.redResUp, this.resample);
            return text;
        }
    }
    
    internal sealed class VlcEntry {
        
        public int code;
        
        public int len;
        
        public static VlcEntry[] CreateEntries(int count) {
            VlcEntry[] entries = new VlcEntry[count];
            for (int i = 0; (i < count); i++) {
                entries[i] = new VlcEntry();
            }
            return entries;
        }
    }
    
    /// <summary>
    /// Frame information.
    /// </summary>
    internal sealed class FrameSet {
        
        public int picIndex;
        
        public Picture a_Frame;
        
        public Picture c_Frame;
        
        public Picture l_Frame;
        
        public Picture n_Frame;
        
        public Picture r_Frame;
        
        public Picture v_Frame;
        
        public MediaCodec.MotionCore.MotionVector[] warpParams = new MediaCodec.MotionCore.MotionVector[4];
        
        public FrameSet() {
            int i = 0;
            while ((i < 4)) {
                this.warpParams[i] = new MediaCodec.MotionCore.MotionVector();
                unchecked {
                    i = (i + 1);
                }
            }
        }
    }
    
    internal sealed class Macroblock {
        
        public byte not_coded;
        
        public int lumaErr;
        
        public int quant;
        
        public Model.MacroBlockType type;
        
        public byte validPredInter;
        
        public App.Sampling.SyncSamples.MacroblockPredictionState[] block = new App.Sampling.SyncSamples.MacroblockPredictionState[6];
        
        public MediaCodec.MotionCore.MotionVector[] mv = new MediaCodec.MotionCore.MotionVector[4];
        
        public Macroblock(bool withBlocks) {
            for (int i = 0; (i < 4); i++) {
                this.mv[i] = new MediaCodec.MotionCore.MotionVector();
            }
            if (withBlocks) {
                for (int j = 0; (j < 6); j++) {
                    this.block[j] = new App.Sampling.SyncSamples.MacroblockPredictionState();
                }
            }
        }
        
        public Macroblock() {
            for (int i = 0; (i < 4); i++) {
                this.mv[i] = new MediaCodec.MotionCore.MotionVector();
            }
        }
        
        public override string ToString() {
            string text = string.Format(App.Metadata.Names.StringDecoder.Decode(289419304), this.type, this.quant);
            MediaCodec.MotionCore.MotionVector[] vectors = this.mv;
            for (int i = 0; (i < vectors.Length); i++) {
                MediaCodec.MotionCore.MotionVector vector = vectors[i];
                text = (text + string.Format(Text.Tables.StringTableA.GetString(289419339), vector.dx, vector.dy));
            }
            return text;
        }
    }
    
    /// <summary>
    /// For advanced intra coding.
    /// </summary>
    internal sealed class DctBlock {
        
        public short dct_dc;
        
        public short[] dct_acA;
        
        public short[] dct_acC;
        
        public int ipredA;
        
        public int ipredC;
        
        public DctBlock() {
            this.dct_acA = new short[8];
            this.dct_acC = new short[8];
        }
    }
    
    internal sealed class PictureParams {
        
        public int scalability_type;
        
        public int PAR_code;
        
        public int PAR_height;
        
        public int PAR_width;
        
        public int height;
        
        public int width;
        
        public void CopyFrom(PictureParams source) {
            this.height = source.height;
            this.PAR_code = source.PAR_code;
            this.PAR_height = source.PAR_height;
            this.PAR_width = source.PAR_width;
            this.scalability_type = source.scalability_type;
            this.width = source.width;
        }
    }
    
    internal sealed class Dimensions {
        
        public int width;
        
        public int height;
    }
}
namespace NalUnits {
    
    
    /// <summary>
    /// SampleTableBox
    /// </summary>
    internal sealed class SampleTableBox : App.Boxes.Box {
        
        public SampleTableBox() : 
                base(IsoMedia.BoxTypes.stbl) {
        }
    }
    
    /// <summary>
    /// NALUAnalyzer
    /// </summary>
    internal sealed class NalParser {
        
        private int position;
        
        private int length;
        
        private Mp4.SampleTables.NalUnitType FindNextNalUnit(byte[] data) {
            while ((this.position < (this.length - 3))) {
                if (((data[this.position] == 0) 
                            && ((data[(this.position + 1)] == 0) 
                            && (data[(this.position + 2)] == 1)))) {
                    Mp4.SampleTables.NalUnitType nalType = ((Mp4.SampleTables.NalUnitType)((byte)(data[(this.position + 3)] & 31)));
                    return nalType;
                }
                this.position++;
            }
            return Mp4.SampleTables.NalUnitType.NAL_UT_RESERVED;
        }
        
        public Mp4.SampleTables.AvcFrame ParseNalUnits(EvtaFen.IO.Containers.MediaPackage package) {
            Mp4.SampleTables.AvcFrame frame = new Mp4.SampleTables.AvcFrame();
            Containers.BoxWriter writer = new Containers.BoxWriter();
            this.position = 0;
            this.length = package.DataLength;
            Mp4.SampleTables.NalUnitType nalType = this.FindNextNalUnit(package.Buffer);
            int start = 0;
            while (((this.position < (this.length - 3)) 
                        && (nalType != 0))) {
                start = this.position;
                this.position++;
                this.FindNextNalUnit(package.Buffer);
                if (((nalType == Mp4.SampleTables.NalUnitType.NAL_UT_SPS) 
                            || (nalType == Mp4.SampleTables.NalUnitType.NAL_UT_SPS_EX))) {
                    if ((this.position != (this.length - 3))) {
                        this.position--;
                    }
                    else {
                        this.position = (this.position + 3);
                    }
                    start = (start + 3);
                    int size = ((System.Math.Min(this.position, (this.length - 1)) - start) 
                                + 1);
                    frame.sps = new byte[size];
                    System.Array.Copy(package.Buffer, start, frame.sps, 0, size);
                    nalType = this.FindNextNalUnit(package.Buffer);
                }
                else if ((nalType == Mp4.SampleTables.NalUnitType.NAL_UT_PPS)) {
                    if ((this.position != (this.length - 3))) {
                        this.position--;
                    }
                    else {
                        this.position = (this.position + 3);
                    }
                    start = (start + 3);
                    int size = ((System.Math.Min(this.position, (this.length - 1)) - start) 
                                + 1);
                    frame.pps = new byte[size];
                    System.Array.Copy(package.Buffer, start, frame.pps, 0, size);
                    nalType = this.FindNextNalUnit(package.Buffer);
                }
                else if (((nalType == Mp4.SampleTables.NalUnitType.NAL_UT_SLICE) 
                            || ((nalType == Mp4.SampleTables.NalUnitType.NAL_UT_IDR_SLICE) 
                            || (nalType == Mp4.SampleTables.NalUnitType.NAL_UT_AUXILIARY)))) {
                    if ((this.position != (this.length - 3))) {
                        this.position--;
                    }
                    else {
                        this.position = (this.position + 3);
                    }
                    start = (start + 3);
                    int size = (this.position - start);
                    System.Console.WriteLine(App.Metadata.Names.TextDecoder.DecodeText(289419355), size);
                    writer.WriteInt32(size);
                    writer.WriteRange(package.Buffer, start, size);
                    nalType = this.FindNextNalUnit(package.Buffer);
                }
                else {
                    nalType = this.FindNextNalUnit(package.Buffer);
                }
            }
            if ((writer.BytesWritten > 0)) {
                frame.frameData = new EvtaFen.IO.Containers.MediaPackage();
                frame.frameData.Buffer = (writer.stream as System.IO.MemoryStream).GetBuffer();
                frame.frameData.DataLength = ((int)(writer.BytesWritten));
                frame.frameData.startTime = package.startTime;
                frame.frameData.endTime = package.endTime;
            }
            return frame;
        }
    }
    
    internal static class ByteWriter {
        
        public static void WriteByte(byte[] buffer, ref uint offset, byte value) {
            buffer[offset++] = value;
        }
        
        public static void WriteChar(byte[] buffer, ref uint offset, char value) {
            NalUnits.ByteWriter.WriteByte(buffer, ref offset, ((byte)(value)));
        }
        
        public static void WriteUInt16(byte[] buffer, ref uint offset, int value) {
            NalUnits.ByteWriter.WriteByte(buffer, ref offset, ((byte)(((value >> 8) & 255))));
            NalUnits.ByteWriter.WriteByte(buffer, ref offset, ((byte)((value & 255))));
        }
        
        public static void WriteUInt24(byte[] buffer, ref uint offset, int value) {
            NalUnits.ByteWriter.WriteByte(buffer, ref offset, ((byte)(((value >> 16) & 255))));
            NalUnits.ByteWriter.WriteUInt16(buffer, ref offset, value);
        }
        
        public static void WriteUInt32(byte[] buffer, ref uint offset, int value) {
            NalUnits.ByteWriter.WriteByte(buffer, ref offset, ((byte)(((value >> 24) & 255))));
            NalUnits.ByteWriter.WriteUInt24(buffer, ref offset, value);
        }
        
        public static void WriteDouble(byte[] buffer, ref uint offset, double value) {
            long bits = System.BitConverter.DoubleToInt64Bits(value);
            NalUnits.ByteWriter.WriteUInt32(buffer, ref offset, ((int)((bits >> 32))));
            NalUnits.ByteWriter.WriteUInt32(buffer, ref offset, ((int)(bits)));
        }
        
        public static void WriteInt32(byte[] buffer, ref uint offset, int value) {
            NalUnits.ByteWriter.WriteUInt32(buffer, ref offset, value);
        }
        
        public static void WriteChars(byte[] buffer, ref uint offset, string value) {
            for (int i = 0; (i < value.Length); i++) {
                NalUnits.ByteWriter.WriteChar(buffer, ref offset, value[i]);
            }
        }
        
        public static void WriteBytes(byte[] buffer, ref uint offset, byte[] value) {

            System.Array.Copy(value, 0, buffer, ((int)(offset)), value.Length);
            offset = (offset + ((uint)(value.Length)));
        }
        
        public static void WriteLengthPrefixedString(byte[] buffer, ref uint offset, string value) {
            NalUnits.ByteWriter.WriteUInt16(buffer, ref offset, value.Length);
            NalUnits.ByteWriter.WriteChars(buffer, ref offset, value);
        }
        
        public static void WriteTypedString(byte[] buffer, ref uint offset, string value) {
            NalUnits.ByteWriter.WriteByte(buffer, ref offset, 2);
            NalUnits.ByteWriter.WriteUInt16(buffer, ref offset, value.Length);
            NalUnits.ByteWriter.WriteChars(buffer, ref offset, value);
        }
        
        public static void WriteTypedDouble(byte[] buffer, ref uint offset, double value) {
            NalUnits.ByteWriter.WriteByte(buffer, ref offset, 0);
            NalUnits.ByteWriter.WriteDouble(buffer, ref offset, value);
        }
        
        public static void WriteBool(byte[] buffer, ref uint offset, bool value) {
            NalUnits.ByteWriter.WriteByte(buffer, ref offset, 1);
            NalUnits.ByteWriter.WriteByte(buffer, ref offset, (value ? ((byte)(1)) : ((byte)(0))));
        }
    }
}
