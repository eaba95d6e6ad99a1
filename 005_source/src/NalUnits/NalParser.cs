/*
 * Splits an H.264 byte stream held in a MediaPackage into NAL units by scanning for 00 00 01 start
 * codes. It keeps the SPS and PPS payloads on an AvcFrame and rewrites slice units as a 4-byte
 * size followed by the unit bytes. ParseNalUnits resets the shared position and length fields and
 * then alternates with FindNextNalUnit, which moves position forward to the next start code.
 * ByteWriter holds separate helpers that write big-endian values at an offset the caller passes by
 * ref.
 */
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
        
        /// <summary>
        /// Scans positions 0 up to length - 4 for 00 00 01 and returns the low five bits of the
        /// byte after it; for example 00 00 01 67 gives 0x67 &amp; 31 = 7. A start code beginning
        /// at length - 3 or later is never found, and when none is found it returns NAL_UT_RESERVED
        /// with position at length - 3.
        /// </summary>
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
        
        /// <summary>
        /// Each pass saves the current start code in start, finds the next one to mark the end,
        /// copies or writes the unit, then reads the following unit's type. A type not handled
        /// below is skipped, and a package with no start code leaves the frame unset by this
        /// method.
        /// </summary>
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
                // Steps past the current start code so it isn't found again; the returned type is
                // dropped because it is read again after the copy.
                this.position++;
                this.FindNextNalUnit(package.Buffer);
                if (((nalType == Mp4.SampleTables.NalUnitType.NAL_UT_SPS) 
                            || (nalType == Mp4.SampleTables.NalUnitType.NAL_UT_SPS_EX))) {
                    // Position equals length - 3 only when no further start code was found, and
                    // then the unit runs to the end (position becomes length); otherwise it steps
                    // back to the byte before the next start code.
                    if ((this.position != (this.length - 3))) {
                        this.position--;
                    }
                    else {
                        this.position = (this.position + 3);
                    }
                    start = (start + 3);
                    // Inclusive end: with length 20, an SPS at 0 and the next start code at 10,
                    // position is 9 and start is 3, so size is 9 - 3 + 1 = 7 (bytes 3..9); with no
                    // next start code, Min clamps 20 to 19 and size is 17.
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
                    // Exclusive end, unlike the SPS and PPS: with the same numbers a slice takes 9
                    // - 3 = 6 bytes (3..8), and with no next start code it takes length - start.
                    int size = (this.position - start);
                    System.Console.WriteLine(App.Metadata.Names.TextDecoder.DecodeText(289419355), size);
                    // The slices of one package end up back to back in the writer, each preceded
                    // by its size.
                    writer.WriteInt32(size);
                    writer.WriteRange(package.Buffer, start, size);
                    nalType = this.FindNextNalUnit(package.Buffer);
                }
                else {
                    nalType = this.FindNextNalUnit(package.Buffer);
                }
            }
            // The frame gets frameData only if a slice was written. GetBuffer returns the stream's
            // whole internal buffer, which can be longer than the data, so DataLength takes the
            // real count from BytesWritten.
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
    
    /// <summary>
    /// Each method stores at buffer[offset] and advances offset by the number of bytes written.
    /// Writing past the end of the array throws from the array access or from Array.Copy.
    /// </summary>
    internal static class ByteWriter {
        
        public static void WriteByte(byte[] buffer, ref uint offset, byte value) {
            buffer[offset++] = value;
        }
        
        public static void WriteChar(byte[] buffer, ref uint offset, char value) {
            // Keeps only the low byte of the char, so the high bits of a character above 255 are
            // lost.
            NalUnits.ByteWriter.WriteByte(buffer, ref offset, ((byte)(value)));
        }
        
        public static void WriteUInt16(byte[] buffer, ref uint offset, int value) {
            NalUnits.ByteWriter.WriteByte(buffer, ref offset, ((byte)(((value >> 8) & 255))));
            NalUnits.ByteWriter.WriteByte(buffer, ref offset, ((byte)((value & 255))));
        }
        
        /// <summary>
        /// Writes bits 16..23 and then lets WriteUInt16 write the lower two bytes. WriteUInt32
        /// prepends bits 24..31 the same way, so 0x01020304 becomes 01 02 03 04.
        /// </summary>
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
            // The 2-byte prefix holds only the low 16 bits of the length.
            NalUnits.ByteWriter.WriteUInt16(buffer, ref offset, value.Length);
            NalUnits.ByteWriter.WriteChars(buffer, ref offset, value);
        }
        
        public static void WriteTypedString(byte[] buffer, ref uint offset, string value) {
            // A one-byte type marker comes first: 2 here, 0 in WriteTypedDouble and 1 in
            // WriteBool.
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
