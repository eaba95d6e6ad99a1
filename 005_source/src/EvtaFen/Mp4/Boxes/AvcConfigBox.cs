/*
 * Serializes several MP4 boxes and also provides a separable 8x8 block transform with its inverse.
 * Every Write override here follows one pattern: build a fresh BoxWriter, write the payload fields
 * in the fixed order of the layout, call AppendTo(parent), then return base.Write(data), which
 * leaves the header to the base class. AvcConfigBox serializes the parameter sets held in its
 * AvcDecoderConfig. AvcSampleEntry reuses the VisualSampleEntry payload and only sets its name in
 * Prepare. DctTransform keeps all of its working arrays as instance fields, so every call on one
 * instance reuses the same buffers and calls on that instance must not overlap.
 */
using System;
using System.Collections.Generic;
using App.Boxes;
using App.Metadata.Names;
using App.Sampling.SampleSizes;
using Containers;
using Text.Tables;
using Mp4.Types;
using BoxWriter = Containers.BoxWriter;

namespace Mp4.Boxes
{
    /*
     [aligned(8) class AVCDecoderConfigurationRecord {
         unsigned int(8) configurationVersion = 1;
         unsigned int(8) AVCProfileIndication;
         unsigned int(8) profile_compatibility;
         unsigned int(8) AVCLevelIndication;
         bit(6) reserved = ‘111111’b;
         unsigned int(2) lengthSizeMinusOne;
         bit(3) reserved = ‘111’b;
         unsigned int(5) numOfSequenceParameterSets;
         for (i=0; i < numOfSequenceParameterSets; i++) {
             unsigned int(16) sequenceParameterSetLength ;
             bit(8*sequenceParameterSetLength) sequenceParameterSetNALUnit;
         }
         unsigned int(8) numOfPictureParameterSets;
         for (i=0; i < numOfPictureParameterSets; i++) {
             unsigned int(16) pictureParameterSetLength;
             bit(8*pictureParameterSetLength) pictureParameterSetNALUnit;
         }
     }
     */

    internal sealed class AvcConfigBox : Box
    {
        #region Fields

        /// <summary>
        /// Write reads this record. The initializer gives a new box the AvcDecoderConfig defaults
        /// and empty parameter-set lists, so a box with no sets added still writes two zero counts.
        /// </summary>
        public AvcDecoderConfig AVCConfig = new AvcDecoderConfig();

        #endregion

        #region Constructors

        public AvcConfigBox()
            : base(BoxTypes.avcC)
        {
        }

        #endregion Constructors

        #region Methods

        public override Boolean Prepare()
        {
            var retVal = base.Prepare();
            // Base preparation runs first and its result is returned unchanged. The name is then
            // taken from a string table entry.
            this.SetName(XorStringDecoderB.Decode(289419381));
            return retVal;
        }

        /// <summary>
        /// Payload size example with the defaults, one 20-byte SPS and one 4-byte PPS: 4
        /// single-byte fields, 0xFF (3 | 252), 0xE1 (1 | 224), 2+20 SPS bytes, 0x01, then 2+4 PPS
        /// bytes, for 35 bytes in all.
        /// </summary>
        public override BoxWriter Write(BoxWriter parent)
        {
            var data = new BoxWriter();
            data.WriteByte(AVCConfig.ConfigurationVersion);
            data.WriteByte(AVCConfig.AVCProfileIndication);
            data.WriteByte(AVCConfig.ProfileCompatibility);
            data.WriteByte(AVCConfig.AVCLevelIndication);
            // reserved(6) + length_siz_minus_one (2)
            data.WriteByte((Byte)(AVCConfig.LengthSize - 1 | 252));
            // reserved (3) + num of seq param sets (5)
            data.WriteByte((Byte)(AVCConfig.SequenceParameterSets.Count | 224));
            // Each SPS is written as a 16-bit byte length followed by its raw bytes. Both this
            // loop and the count byte above read the same list, so the count and the entries
            // always agree.
            for (var i = 0; i < AVCConfig.SequenceParameterSets.Count; i++)
            {
                data.WriteUInt16((UInt16)AVCConfig.SequenceParameterSets[i].Length);
                data.WriteBytes(AVCConfig.SequenceParameterSets[i]);
            }
            // num of param sets 
            data.WriteByte((Byte)AVCConfig.PictureParameterSets.Count);
            // PPS entries use the same length-prefixed form. Their count byte has no reserved bits
            // ORed in, unlike the SPS count.
            for (var i = 0; i < AVCConfig.PictureParameterSets.Count; i++)
            {
                data.WriteUInt16((UInt16)AVCConfig.PictureParameterSets[i].Length);
                data.WriteBytes(AVCConfig.PictureParameterSets[i]);
            }
            data.AppendTo(parent);
            return base.Write(data);
        }

        #endregion Methods
    }

    /// <summary>
    /// Two passes do the transform, first along each of the eight rows and then down each of the
    /// eight columns, with rounding only at the end. Blocks are 64 contiguous Int16 values in
    /// row-major order starting at the given offset. Example: a block of all 100s goes forward to
    /// 800 at index 0 and zeros elsewhere, and InverseDct turns that back into all 100s.
    /// </summary>
    internal sealed class DctTransform
    {
        #region Fields

        public float[,] Block8x8;
        /// <summary>
        /// values and butterfly are per-line scratch for one row or column. matrix holds the row
        /// results and is then overwritten by the column results. block is a 64-entry staging
        /// buffer for LoadBlock and StoreBlock.
        /// </summary>
        private float[] values = new float[8];
        private float[] butterfly = new float[8];
        private float[,] matrix = new float[8, 8];
        private Int16[] block = new Int16[64];
        #endregion

        #region Methods

        /// <summary>
        /// Working in place is valid because ForwardDct reads the whole source during its row pass
        /// and writes the destination only after both passes finish.
        /// </summary>
        public void ForwardDctInPlace(Int16[] data, int offset)
        {
            ForwardDct(data, offset, data, offset);
        }

        /// <summary>
        /// Row r of the 8x8 tile starts at sourceOffset + r * stride. With stride 320 and offset 0,
        /// the rows start at 0, 320, …, 2240. The bytes are widened into block before the forward
        /// pass, and the 64 results land at destinationOffset.
        /// </summary>
        public void LoadBlock(byte[] source, int sourceOffset, int stride, Int16[] destination, int destinationOffset)
        {
            for (int row = 0, sourceIndex = sourceOffset, blockIndex = 0; row < 8; row++, sourceIndex += stride, blockIndex += 8)
            {
                for (var col = 0; col < 8; col++)
                {
                    block[blockIndex + col] = source[sourceIndex + col];
                }
            }
            ForwardDct(block, 0, destination, destinationOffset);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Same in-place reasoning as ForwardDctInPlace: the source is fully read into matrix
        /// before any destination write.
        /// </summary>
        public void InverseDctInPlace(Int16[] data, int offset)
        {
            InverseDct(data, offset, data, offset);
        }

        /// <summary>
        /// The inverse goes into the shared block buffer. The values are then clamped and copied
        /// out eight per row, with stride bytes between row starts.
        /// </summary>
        public void StoreBlock(Int16[] source, int sourceOffset, int stride, Byte[] destination, int destinationOffset)
        {
            InverseDct(source, sourceOffset, block, 0);
            for (int blockIndex = 0, destinationIndex = destinationOffset, row = 0; row < 8; destinationIndex += stride, blockIndex += 8, row++)
            {
                for (var col = 0; col < 8; col++)
                {
                    // Values are clamped to the range 1 to 255 before the byte cast, so -5 becomes
                    // 1, 0 becomes 1, and 300 becomes 255.
                    destination[destinationIndex + col] = (byte)Max(Min(block[blockIndex + col], 255), 1);
                }
            }
        }

        #endregion Methods

        #region Methods

        /// <summary>
        /// Each row is split into mirrored sums and differences. The even half produces outputs 0,
        /// 2, 4 and 6, and the odd half produces 1, 3, 5 and 7, all stored in matrix. The same
        /// steps then run on the columns of matrix.
        /// </summary>
        public void ForwardDct(Int16[] source, int sourceOffset, Int16[] destination, int destinationOffset)
        {
            for (var row = 0; row < 8; row++)
            {
                for (var col = 0; col < 8; col++)
                {
                    values[col] = source[sourceOffset + row * 8 + col];
                }
                // Pairs (col, 7-col) are folded: sums go to butterfly 0–3 and differences to 4–7.
                // For a row 1..8 this gives butterfly[0]=9 and butterfly[7]=-7.
                for (var col = 0; col < 4; col++)
                {
                    var mirror = 7 - col;
                    butterfly[col] = values[col] + values[mirror];
                    butterfly[mirror] = values[col] - values[mirror];
                }
                values[0] = butterfly[0] + butterfly[3];
                values[1] = butterfly[1] + butterfly[2];
                values[2] = butterfly[1] - butterfly[2];
                values[3] = butterfly[0] - butterfly[3];
                values[4] = butterfly[4];
                values[5] = (butterfly[6] - butterfly[5]) * 0.7071068f;
                values[6] = (butterfly[6] + butterfly[5]) * 0.7071068f;
                values[7] = butterfly[7];
                // The even outputs come only from the four sums. For a constant row v, only column
                // 0 is nonzero, at 8v * 0.3535534.
                matrix[row, 0] = (values[0] + values[1]) * 0.3535534f;
                matrix[row, 4] = (values[0] - values[1]) * 0.3535534f;
                matrix[row, 2] = values[2] * 0.1913417f + values[3] * 0.4619398f;
                matrix[row, 6] = values[3] * 0.1913417f - values[2] * 0.4619398f;
                // The odd outputs come from the four differences after a second fold. A constant
                // row makes all four differences zero, so outputs 1, 3, 5 and 7 are 0.
                butterfly[4] = values[4] + values[5];
                butterfly[7] = values[7] + values[6];
                butterfly[5] = values[4] - values[5];
                butterfly[6] = values[7] - values[6];
                matrix[row, 1] = butterfly[4] * 0.0975452f + butterfly[7] * 0.4903926f;
                matrix[row, 5] = butterfly[5] * 0.4157348f + butterfly[6] * 0.2777851f;
                matrix[row, 7] = butterfly[7] * 0.0975452f - butterfly[4] * 0.4903926f;
                matrix[row, 3] = butterfly[6] * 0.4157348f - butterfly[5] * 0.2777851f;
            }
            // The column pass works in place inside matrix because each column's eight entries are
            // copied into butterfly before that column is overwritten.
            for (var col = 0; col < 8; col++)
            {
                for (var row = 0; row < 4; row++)
                {
                    var mirror = 7 - row;
                    butterfly[row] = matrix[row, col] + matrix[mirror, col];
                    butterfly[mirror] = matrix[row, col] - matrix[mirror, col];
                }
                values[0] = butterfly[0] + butterfly[3];
                values[1] = butterfly[1] + butterfly[2];
                values[2] = butterfly[1] - butterfly[2];
                values[3] = butterfly[0] - butterfly[3];
                values[4] = butterfly[4];
                values[5] = (butterfly[6] - butterfly[5]) * 0.7071068f;
                values[6] = (butterfly[6] + butterfly[5]) * 0.7071068f;
                values[7] = butterfly[7];
                matrix[0, col] = (values[0] + values[1]) * 0.3535534f;
                matrix[4, col] = (values[0] - values[1]) * 0.3535534f;
                matrix[2, col] = values[2] * 0.1913417f + values[3] * 0.4619398f;
                matrix[6, col] = values[3] * 0.1913417f - values[2] * 0.4619398f;
                butterfly[4] = values[4] + values[5];
                butterfly[7] = values[7] + values[6];
                butterfly[5] = values[4] - values[5];
                butterfly[6] = values[7] - values[6];
                matrix[1, col] = butterfly[4] * 0.0975452f + butterfly[7] * 0.4903926f;
                matrix[5, col] = butterfly[5] * 0.4157348f + butterfly[6] * 0.2777851f;
                matrix[7, col] = butterfly[7] * 0.0975452f - butterfly[4] * 0.4903926f;
                matrix[3, col] = butterfly[6] * 0.4157348f - butterfly[5] * 0.2777851f;
            }
            // Math.Round uses round-half-to-even, so 2.5 becomes 2 and 3.5 becomes 4 before the
            // Int16 cast.
            for (var row = 0; row < 8; row++)
            {
                for (var col = 0; col < 8; col++)
                {
                    destination[destinationOffset + row * 8 + col] = (Int16)Math.Round(matrix[row, col]);
                }
            }
        }

        /// <summary>
        /// The steps run in reverse order of ForwardDct. Odd inputs 1, 3, 5 and 7 form odd1–odd7,
        /// even inputs form butterfly 0–3, and a final mirrored sum and difference produces each
        /// output pair. Rows are processed first, then columns. Example: 800 at index 0 and zeros
        /// elsewhere gives 282.84 across row 0, then 100 in every cell.
        /// </summary>
        public void InverseDct(Int16[] source, int sourceOffset, Int16[] destination, int destinationOffset)
        {
            for (var row = 0; row < 8; row++)
            {
                var start = sourceOffset + row * 8;
                for (var col = 0; col < 8; col++)
                {
                    values[col] = source[start + col];
                }
                var odd1 = values[1] * 0.0975452f - values[7] * 0.4903926f;
                var odd7 = values[7] * 0.0975452f + values[1] * 0.4903926f;
                var odd5 = values[5] * 0.4157348f - values[3] * 0.2777851f;
                var odd3 = values[3] * 0.4157348f + values[5] * 0.2777851f;
                butterfly[0] = (values[0] + values[4]) * 0.3535534f;
                butterfly[1] = (values[0] - values[4]) * 0.3535534f;
                butterfly[2] = values[2] * 0.1913417f - values[6] * 0.4619398f;
                butterfly[3] = values[6] * 0.1913417f + values[2] * 0.4619398f;
                // The odd results are recombined here, before the even values 0–3 are rebuilt from
                // butterfly. This order means values[4] and values[7] are overwritten only after
                // odd1–odd7 have been computed.
                values[4] = odd1 + odd5;
                butterfly[5] = odd1 - odd5;
                butterfly[6] = odd7 - odd3;
                values[7] = odd7 + odd3;
                values[5] = (butterfly[6] - butterfly[5]) * 0.7071068f;
                values[6] = (butterfly[6] + butterfly[5]) * 0.7071068f;
                values[0] = butterfly[0] + butterfly[3];
                values[1] = butterfly[1] + butterfly[2];
                values[2] = butterfly[1] - butterfly[2];
                values[3] = butterfly[0] - butterfly[3];
                // The output pair (col, 7-col) gets the sum and the difference of the same two
                // intermediates, which undoes the forward fold.
                for (var col = 0; col < 4; col++)
                {
                    var mirror = 7 - col;
                    matrix[row, col] = values[col] + values[mirror];
                    matrix[row, mirror] = values[col] - values[mirror];
                }
            }
            // The column pass copies each column into values first, so overwriting that column of
            // matrix afterwards loses nothing.
            for (var col = 0; col < 8; col++)
            {
                for (var row = 0; row < 8; row++)
                {
                    values[row] = matrix[row, col];
                }
                var odd1 = values[1] * 0.0975452f - values[7] * 0.4903926f;
                var odd7 = values[7] * 0.0975452f + values[1] * 0.4903926f;
                var odd5 = values[5] * 0.4157348f - values[3] * 0.2777851f;
                var odd3 = values[3] * 0.4157348f + values[5] * 0.2777851f;
                butterfly[0] = (values[0] + values[4]) * 0.3535534f;
                butterfly[1] = (values[0] - values[4]) * 0.3535534f;
                butterfly[2] = values[2] * 0.1913417f - values[6] * 0.4619398f;
                butterfly[3] = values[6] * 0.1913417f + values[2] * 0.4619398f;
                values[4] = odd1 + odd5;
                butterfly[5] = odd1 - odd5;
                butterfly[6] = odd7 - odd3;
                values[7] = odd7 + odd3;
                values[5] = (butterfly[6] - butterfly[5]) * 0.7071068f;
                values[6] = (butterfly[6] + butterfly[5]) * 0.7071068f;
                values[0] = butterfly[0] + butterfly[3];
                values[1] = butterfly[1] + butterfly[2];
                values[2] = butterfly[1] - butterfly[2];
                values[3] = butterfly[0] - butterfly[3];
                for (var row = 0; row < 4; row++)
                {
                    var mirror = 7 - row;
                    matrix[row, col] = values[row] + values[mirror];
                    matrix[mirror, col] = values[row] - values[mirror];
                }
            }
            for (var row = 0; row < 8; row++)
            {
                var start = destinationOffset + row * 8;
                for (var col = 0; col < 8; col++)
                {
                    destination[start + col] = (Int16)Math.Round(matrix[row, col]);
                }
            }
        }

        /// <summary>
        /// Max and Min serve the clamp in StoreBlock. When the inputs are equal, both return the
        /// second argument.
        /// </summary>
        public Int32 Max(Int32 first, Int32 second)
        {
            if (first > second)
            {
                return first;
            }
            else
            {
                return second;
            }
        }

        public Int32 Min(Int32 first, Int32 second)
        {
            if (first < second)
            {
                return first;
            }
            return second;
        }
        #endregion
    }

    internal sealed class AvcSampleEntry : VisualSampleEntry
    {
        #region Constructors

        public AvcSampleEntry(BoxTypes type)
            : base(type)
        {
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// The payload comes entirely from VisualSampleEntry.Write. This override only adds a name
        /// after base preparation.
        /// </summary>
        public override bool Prepare()
        {
            var result = base.Prepare();
            this.SetName(XorStringDecoderB.Decode(289419380));
            return result;
        }

        #endregion Methods
    }

    internal sealed class FileTypeBox : Box
    {
        #region Fields

        /// <summary>
        /// The default major brand comes from a text table. Write emits it in a fixed 4-character
        /// field.
        /// </summary>
        public string Major_Brand = TextDecoder.DecodeText(289419380);
        public uint Minor_Version = 1;
        public List<string> Compatible_Brands = new List<string>();

        #endregion

        #region Constructors

        public FileTypeBox()
            : base(BoxTypes.ftyp)
        {
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// The payload is the brand, the 32-bit minor version, then every compatible brand in list
        /// order, each in 4 characters. Two compatible brands give 16 bytes.
        /// </summary>
        public override BoxWriter Write(BoxWriter parent)
        {
            var data = new BoxWriter();
            data.WriteAscii(Major_Brand, 4);
            data.WriteUInt32(Minor_Version);
            foreach (var s in Compatible_Brands)
            {
                data.WriteAscii(s, 4);
            }
            data.AppendTo(parent);
            return base.Write(data);
        }

        /// <summary>
        /// Returns true without calling base.Prepare.
        /// </summary>
        public override bool Prepare()
        {
            return true;
        }

        #endregion Methods
    }

    internal class VisualSampleEntry : SampleEntry
    {
        #region Fields

        public UInt16 Predefined;
        public UInt16 Width;
        public UInt16 Height;
        public double HorizontalResolution = 72;
        public double VerticalResolution = 72;
        public UInt16 FrameCount = 1;
        public string CompressorName;
        public UInt16 Depth = 24;
        public UInt32[] Predefined2 = new uint[3];

        #endregion

        #region Constructors

        public VisualSampleEntry(BoxTypes type)
            : base(type)
        {
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Fixed layout: 2 + 2 zero bytes and three zero 32-bit words come first, then width,
        /// height, the two resolutions, a zero word, the frame count, a 32-byte zeroed name slot,
        /// depth, and 0xFFFF.
        /// </summary>
        public override BoxWriter Write(BoxWriter parent)
        {
            var data = new BoxWriter();
            data.WriteUInt16(0);
            data.WriteUInt16(0);
            data.WriteRepeatedUInt32(3, 0);
            data.WriteUInt16(Width);
            data.WriteUInt16(Height);
            // Resolutions are stored as 16.16 fixed point. The default 72 becomes 72 * 65536 =
            // 4718592 (0x00480000).
            data.WriteUInt32((uint)(HorizontalResolution * 65536));
            data.WriteUInt32((uint)(VerticalResolution * 65536));
            data.WriteUInt32(0);
            data.WriteUInt16(FrameCount);
            data.WriteRepeatedByte(32, 0);
            data.WriteUInt16(Depth);
            data.WriteUInt16(65535);
            data.AppendTo(parent);
            return base.Write(data);
        }

        #endregion Methods
    }

    internal sealed class AvcDecoderConfig
    {
        #region Fields

        public Byte[] Data = null;

        public Byte ConfigurationVersion = 1;
        public Byte AVCProfileIndication = 66;
        public Byte ProfileCompatibility = 224;
        public Byte AVCLevelIndication = 30;
        /// <summary>
        /// AvcConfigBox writes LengthSize - 1 into two bits, so LengthSize must be 1 to 4. The
        /// default of 4 is written as 3.
        /// </summary>
        public Byte LengthSize = 4;

        /// <summary>
        /// Each entry is one raw parameter-set unit. Entries are written in list order, each with
        /// its own 16-bit length prefix.
        /// </summary>
        public List<Byte[]> SequenceParameterSets = new List<Byte[]>();
        public List<Byte[]> PictureParameterSets = new List<Byte[]>();
        #endregion
    }

    internal sealed class MediaHeaderBox : FullBox
    {
        #region Fields

        /// <summary>
        /// Both timestamps default to the local time when the box is constructed, not when Write
        /// runs.
        /// </summary>
        public System.DateTime CreationTime = System.DateTime.Now;
        public System.DateTime ModificationTime = System.DateTime.Now;
        public uint TimeScale;
        public System.TimeSpan Duration = System.TimeSpan.FromSeconds(0);
        public UInt16 Language = 0x55C4; // undetermined
        public UInt16 Predefined;
        #endregion

        #region Constructors

        public MediaHeaderBox(byte version)
            : base(BoxTypes.mdhd, version, 0)
        {
        }

        #endregion Constructors

        #region Methods

        public override BoxWriter Write(BoxWriter parent)
        {
            var data = new BoxWriter();
            // Version 1 writes 64-bit times and duration, making a 32-byte payload. Any other
            // version writes 32-bit fields (casts keep the low 32 bits) in a 20-byte payload.
            if (Version == 1)
            {
                data.WriteUInt64(Codec.Dsp.FourCcUtil.ToMacSeconds(CreationTime));
                data.WriteUInt64(Codec.Dsp.FourCcUtil.ToMacSeconds(ModificationTime));
                data.WriteUInt32(TimeScale);
                data.WriteUInt64(Codec.Dsp.FourCcUtil.ToTimeUnits(Duration, TimeScale));
            }
            else
            {
                data.WriteUInt32((uint)Codec.Dsp.FourCcUtil.ToMacSeconds(CreationTime));
                data.WriteUInt32((uint)Codec.Dsp.FourCcUtil.ToMacSeconds(ModificationTime));
                data.WriteUInt32(TimeScale);
                data.WriteUInt32((uint)Codec.Dsp.FourCcUtil.ToTimeUnits(Duration, TimeScale));
            }
            data.WriteUInt16(Language);
            data.WriteUInt16(Predefined);
            data.AppendTo(parent);
            return base.Write(data);
        }

        #endregion Methods
    }
}

namespace Mp4.MediaHeaders
{
    internal sealed class SoundMediaHeaderBox : FullBox
    {
        #region Fields

        public UInt16 Balance;
        public UInt16 reserved;
        #endregion

        #region Constructors

        public SoundMediaHeaderBox(Byte version)
            : base(BoxTypes.smhd, version, 0)
        {
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// The 4-byte payload is Balance followed by a zero 16-bit word.
        /// </summary>
        public override BoxWriter Write(BoxWriter parent)
        {
            var data = new BoxWriter();
            data.WriteUInt16(Balance);
            data.WriteUInt16(0);
            data.AppendTo(parent);
            return base.Write(data);
        }

        #endregion Methods
    }

    internal sealed class H263Config : Box
    {
        #region Fields

        public string Vendor = TextDecoder.DecodeText(289419360);
        public byte DecoderVersion;
        public byte Level;
        public byte Profile;
        #endregion

        #region Constructors

        public H263Config()
            : base(BoxTypes.d263)
        {
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// The 7-byte payload is the vendor in 4 characters, then the decoder version, level, and
        /// profile bytes.
        /// </summary>
        public override BoxWriter Write(BoxWriter parent)
        {
            var data = new BoxWriter();
            data.WriteAscii(Vendor, 4);
            data.WriteByte(DecoderVersion);
            data.WriteByte(Level);
            data.WriteByte(Profile);
            data.AppendTo(parent);
            return base.Write(data);
        }

        #endregion Methods
    }
}
