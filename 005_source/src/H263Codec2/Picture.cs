/*
 * Holds the data types of the H.263 coder's pictures, options, frame sets, macroblocks and blocks.
 * A Picture built from its size only records that size and the macroblock counts, rounded up.
 * Allocate then gives it bordered planes, in which PlaneX and AnchorX are the same array and
 * PredOffsetX skips the border to the first picture sample. The other constructor allocates flat
 * planes of given sizes and reports failure through its out parameter instead of throwing. The
 * option and format classes copy themselves field by field. The classes holding vector or block
 * arrays fill those arrays with instances in their constructors.
 */
namespace H263Codec2 {
    
    
    /// <summary>
    /// Base video frame.
    /// </summary>
    internal sealed partial class Picture {
        
        public long Time;
        
        public Model.PictureType Type;
        
        /// <summary>
        /// After Allocate this is the same array as AnchorY, so a write through either field is
        /// seen by both.
        /// </summary>
        public byte[] PlaneY;
        
        public byte[] PlaneCb;
        
        public byte[] PlaneCr;
        
        public byte[] AnchorY;
        
        public byte[] AnchorCb;
        
        public byte[] AnchorCr;
        
        /// <summary>
        /// Set to 0 by Allocate, because the anchor is the start of the array.
        /// </summary>
        public int AnchorOffsetY;
        
        public int AnchorOffsetCb;
        
        public int AnchorOffsetCr;
        
        /// <summary>
        /// Index in PlaneY of the first picture sample, past the top and left border; the IpY, IpCb
        /// and IpCr aliases return these offsets.
        /// </summary>
        public int PredOffsetY;
        
        public int PredOffsetCb;
        
        public int PredOffsetCr;
        
        public byte[] Mid;
        
        public int Imid;
        
        public int StepY;
        
        public int StepCb;
        
        public int StepCr;
        
        /// <summary>
        /// Width and Height are kept as given, not rounded to whole macroblocks.
        /// </summary>
        public int Width;
        
        public int Height;
        
        /// <summary>
        /// Macroblock counts are rounded up, so a partial macroblock at the right or bottom edge
        /// counts as a whole one.
        /// </summary>
        public int MbPerRow;
        
        public int MbPerCol;
        
        /// <summary>
        /// Only records the size; no plane exists until Allocate is called. Example: width 176
        /// gives (176 + 15) / 16 = 11 macroblocks per row, and width 180 gives 195 / 16 = 12.
        /// </summary>
        public Picture(int width, int height) {
            this.MbPerRow = ((width + 15) 
                        / 16);
            this.MbPerCol = ((height + 15) 
                        / 16);
            this.Width = width;
            this.Height = height;
        }
        
        /// <summary>
        /// Allocates three flat planes, with Cb and Cr of equal size, and sets no border, offsets
        /// or macroblock counts. Any exception during allocation, such as a negative size or too
        /// little memory, leaves success false and leaves null every plane not yet reached.
        /// </summary>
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
            // Each macroblock count is widened by H263_NUM_EXT_MB border macroblocks on both
            // sides, then shifted left by 3 to count 8 samples per macroblock.
            stride = ((this.MbPerRow + (H263Codec.H263Encoder.H263_NUM_EXT_MB * 2)) 
                        << 3);
            rows = ((this.MbPerCol + (H263Codec.H263Encoder.H263_NUM_EXT_MB * 2)) 
                        << 3);
            // Doubling makes the counts 16 samples per macroblock, the luma size; the chroma
            // planes below halve them back. For example, with 11 macroblocks per row the luma
            // stride is (11 + 2 * H263_NUM_EXT_MB) * 16.
            stride = (stride << 1);
            rows = (rows << 1);
            this.AnchorY = new byte[(stride * rows)];
            this.PlaneY = this.AnchorY;
            this.AnchorOffsetY = 0;
            // Skips 16 rows and 16 columns, one macroblock of border, whatever the value of
            // H263_NUM_EXT_MB; for a stride s the offset is 16 * s + 16.
            this.PredOffsetY = ((stride * 16) 
                        + 16);
            // Each chroma plane has half the luma stride and half the rows, a quarter of the
            // samples, as 4:2:0 sampling needs.
            this.AnchorCb = new byte[((stride / 2) 
                        * (rows / 2))];
            this.AnchorOffsetCb = 0;
            this.PlaneCb = this.AnchorCb;
            // Half of the luma border: 8 rows and 8 columns, which puts the same position as
            // PredOffsetY at half resolution.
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
        
        /// <summary>
        /// Copies all ten flags one at a time; a flag added to the class must also be added here,
        /// or copies will keep their old value.
        /// </summary>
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
        
        /// <summary>
        /// Formats the ten flags, in the order they are declared, with a format string fetched from
        /// the string table.
        /// </summary>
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
        
        /// <summary>
        /// Formats the six flags with a format string decoded from the string table.
        /// </summary>
        public override string ToString() {
            string text = string.Format(App.Metadata.Names.StringDecoder.Decode(289419303), this.PBframes, this.SAC, this.UMV, this.advPred, 
                    this.redResUp, this.resample);
            return text;
        }
    }
    
    internal sealed class VlcEntry {
        
        public int code;
        
        public int len;
        
        /// <summary>
        /// Returns count separate entries, each with code and len 0, so callers can fill them in
        /// place without null checks. A count of 0 gives an empty array.
        /// </summary>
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
        
        /// <summary>
        /// Creates only the four warping vectors; all six Picture fields stay null until they are
        /// set.
        /// </summary>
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
        
        /// <summary>
        /// Six slots, one per 8x8 block of a macroblock; only Macroblock(true) fills them, and
        /// otherwise they stay null.
        /// </summary>
        public App.Sampling.SyncSamples.MacroblockPredictionState[] block = new App.Sampling.SyncSamples.MacroblockPredictionState[6];
        
        public MediaCodec.MotionCore.MotionVector[] mv = new MediaCodec.MotionCore.MotionVector[4];
        
        /// <summary>
        /// Every constructor fills all four mv entries, so they are never null after construction.
        /// </summary>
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
        
        /// <summary>
        /// Same as Macroblock(false): the vectors are created and the block slots are left null.
        /// </summary>
        public Macroblock() {
            for (int i = 0; (i < 4); i++) {
                this.mv[i] = new MediaCodec.MotionCore.MotionVector();
            }
        }
        
        /// <summary>
        /// Starts with the type and quant, then appends one formatted dx, dy pair for each vector,
        /// four in all.
        /// </summary>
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
        
        /// <summary>
        /// Both AC arrays get eight entries; the DC value and the two ipred fields start at 0.
        /// </summary>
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
        
        /// <summary>
        /// Copies all six fields one at a time.
        /// </summary>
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
