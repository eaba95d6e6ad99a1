/*
 * Configures and drives the encoder. Callers set the size, bit rate, frame rate and picture
 * distance first. Configure then builds a default parameter set, overwrites it with those values
 * and hands it to InitializeEncoder. After that, EncodePicture resets the bit writer, encodes one
 * frame and returns a copy of the written bytes. Shared static data (VLC code/length pairs,
 * per-value bit lengths, scan orders, search step patterns) is built once by InitializeTables or
 * set at type load. ValidateParameters checks a parameter set's ranges and throws at the first
 * violation.
 */
using System;
using System.Text;


namespace App.Compression.Motion
{
	internal sealed partial class H263Encoder : H263Codec.MotionCompensator
	{


		/// <summary>
		/// Reset before each picture; EncodePicture copies GetLength bytes out of its bitstream
		/// array.
		/// </summary>
		protected BitReader BitStream = null;

		public EvtaFen.Interfaces.VideoEncoderInputFormat inputFormat;

		private bool initialized;
		private H263Codec2.Picture[] blockBuffers;
		private byte[][] lumaBlocks;
		private byte[][] chromaBlocks;
		private int bRefIndex;
		private int currentRefIndex;
		private int mbCols;
		private int frameCounter;
		private int lastIntraFrame;
		private int macroblockCounter;
		private int gobIndex;
		private int codeBits;
		private int mbRowIndex;
		private int bFrameInterval;
		private int pPicDistance;
		private int bFrameCount;
		private int gobCount;
		/// <summary>
		/// Holds the caller's frame array itself, not a copy, for EncodeFrame to read.
		/// </summary>
		private byte[] inputFrame;
		private int frameRate;
		private int bitRate;
		private int bitBudget;
		private long bitsSpent;
		private int frameSize;
		private long bitsTotal;
		private int resyncFlag;
		private int nextQuant;
		private int dctCoefCount;
		private int alternateQuant;
		private int mvPredY;
		private int rateLoopActive;
		private int headerFlag;
		private byte[] reconLuma;
		private byte[] reconChroma;
		private int refIndex;
		private int height;
		private int lumaWidth;
		private int chromaStride;
		private int lumaStride;
		private int chromaOrigin;
		private int bitsWritten;
		private int headerBits;
		private int frameIndex;
		private int gopIndex;
		private int pictureType;
		private int motionBits;
		private int rateAccumulator;
		private int rateTarget;
		private H263Codec2.Macroblock[] macroblocks;
		private int frameLimit;
		private int mbHeight;
		private int blockX;
		private int blockCount;
		private int cbpFlags;
		private int codedBlocks;
		private int codingMode;
		private int Direction;
		private int[] scratchBuffer;
		private int lumaCost;
		private int chromaCost;
		private int sadCost;
		private int blockRange;
		private int runCount;
		private int levelCount;
		private int SkipResidual;
		private long CbBitCount;
		private long CrBitCount;
		private long LumaBitCount;
		private int mbCount;
		private float psnrLuma;
		private int psnrFrames;
		private int quantEstimate;
		private float psnrChroma;
		private int gobHeaderBits;
		private App.Sampling.SyncSamples.PictureDecodeState rateController;
		private int maxMbIndex;
		private long currentTime;
		private long encodedTimeHigh;
		private int lastPictureTime;
		private int bRefOffset;
		private int bRefDistance;
		private MediaCodec.MotionCore.PictureHeader QuantSettings;
		private App.Sampling.SyncSamples.VolHeader motionField;



		/*
		 *
		 * ENCODER STARTUP
		 *
		 */

		[System.Runtime.CompilerServices.SpecialName]
		public void SetBitRate(int value)
		{
			bitRate = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void SetFrameRate(double value)
		{
			// The fractional part is truncated, so 29.97 becomes 29.
			frameRate = (int)(value);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public int GetIPicDistance()
		{
			// The picture distance is kept in bFrameInterval, and ApplyHeaderFields copies it into
			// IPicdist.
			return bFrameInterval;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void SetIPicDistance(int value)
		{
			bFrameInterval = value;
		}

		public void SetSize(int width, int frameHeight)
		{
			lumaWidth = width;
			height = frameHeight;
		}

		/// <summary>
		/// The setters must run before this call, because their fields are read only here. It
		/// returns true unless SetDefaults, ApplyHeaderFields or InitializeEncoder throws.
		/// </summary>
		public bool Configure()
		{
			Model.EncoderParams staticBuffer = new Model.EncoderParams();

			// The stream buffer is sized width*height*3 from the current fields, e.g. 352x288
			// gives 304,128 bytes. The default Width and Height are overwritten in the next step.
			this.SetDefaults(staticBuffer, lumaWidth * height * 3); /* get a default set-up */

			this.ApplyHeaderFields(staticBuffer); /* modify default setup with user supplied vals */

			InitializeEncoder(staticBuffer);

			return true;
		}

		public byte[] EncodePicture(byte[] frame)
		{
			inputFrame = frame;

			// Resetting first means the returned bytes hold only this picture.
			BitStream.Reset();
			EncodeFrame();

			// Returns a new array of exactly GetLength bytes, so the result does not share storage
			// with BitStream, which the next call resets.
			byte[] buffer = new byte[BitStream.GetLength()];
			System.Array.Copy(BitStream.bitstream, 0, buffer, 0, BitStream.GetLength());

			return buffer;
		}

		/// <summary>
		/// Piecewise length: up to 4 gives 8, 5..8 gives 2v, 9..24 gives v+8, and above 24 gives
		/// 2v-16. For example, 6 gives 12, 10 gives 18 and 30 gives 44.
		/// </summary>
		static byte ComputeCodeLength(byte value)
		{
			if (value > 4)
				if (value > 8)
					if (value > 24)
						return (byte)((value << 1) - 16);
					else
						return (byte)(value + 8);
				else
					return (byte)(value << 1);
			else
				return 8;
		}

		/// <summary>
		/// Up to 4 gives 8, 5..24 gives (v+13)&gt;&gt;1, and above 24 gives v-6. For example, 5
		/// gives 9, 24 gives 18 and 25 gives 19.
		/// </summary>
		static byte ComputeCoefficientBits(byte value)
		{
			if (value <= 4)
				return 8;
			if (value <= 24)
				return (byte)((value + 13) >> 1);
			else
				return (byte)(value - 6);
		}


		/// <summary>
		/// Must follow SetDefaults, since it overwrites the defaults with the values stored by the
		/// setters.
		/// </summary>
		void ApplyHeaderFields(Model.EncoderParams parameters)
		{
			/* Fill in the flags and parameters from user supplied values */
			parameters.BitRate = bitRate;
			parameters.framerate = frameRate;
			parameters.Height = height;
			parameters.Width = lumaWidth;
			parameters.IPicdist = GetIPicDistance();
		}


		/// <summary>
		/// Nonzero once InitializeTables has finished, and shared by all instances.
		/// </summary>
		static int tablesInitialized = 0;
		static int spareCounter = 0;
		static H263Codec2.VlcEntry[] cbpyCodes;
		static H263Codec2.VlcEntry[] iCodeTables;
		static H263Codec2.VlcEntry[] mbCodeTables;
		static byte[] rleTable;
		static byte[] zeroRunTable;

		/// <summary>
		/// Builds the static tables once. The flag is set only at the end, so if an exception
		/// occurs partway the flag stays 0 and the next call rebuilds everything.
		/// </summary>
		public static void InitializeTables()
		{
			if (tablesInitialized != 0)
			{
				return;
			}

			// Each row is a {code, length} pair, copied in order into the VlcEntry arrays below.
			int[,] intraCodes = { {1,1}, {3,4}, {2,4}, {5,6}, {3,3}, {7,7}, {6,7}, {5,9}, 
					 {2,3}, {5,7}, {4,7}, {5,8}, {3,5}, {4,8}, {3,8}, {3,7}, 
					 {4,6}, {4,9}, {3,9}, {2,9} 
			};
			int[,] cbpyTable = { {3,4}, {5,5}, {4,5}, {9,4}, {3,5}, {7,4}, {2,6}, {11,4}, 
					 {2,5}, {3,6}, {5,4}, {10,4}, {4,4}, {8,4}, {6,4}, {3,2} 
			};
			int[,] motionCodes = { 
			 {5,13}, {7,13}, {5,12}, {7,12}, {9,12},{11,12}, {13,12},{15,12}, 
			 {9,11}, {11,11},{13,11},{15,11},{17,11},{19,11}, {21,11},{23,11}, 
			{25,11},{27,11}, {29,11},{31,11}, {33,11},{35,11}, {19,10},{21,10}, 
			{23,10}, {7,8},  {9,8},  {11,8}, {7,7},   {3,5},  {3,4},   {3,3}, 
			{1,1},   {2,3},  {2,4},   {2,5},  {6,7},   {10,8}, {8,8},   {6,8}, 
			{22,10}, {20,10},{18,10}, {34,11},{32,11}, {30,11},{28,11}, {26,11}, 
			{24,11}, {22,11},{20,11}, {18,11},{16,11}, {14,11},{12,11}, {10,11}, 
			 {8,11}, {14,12},{12,12}, {10,12}, {8,12},  {6,12}, {4,12},  {6,13}, 
			 {4,13} 
			};


			iCodeTables = H263Codec2.VlcEntry.CreateEntries(20);
			for (int i = 0; i < 20; i++)
			{
				iCodeTables[i].code = intraCodes[i, 0];
				iCodeTables[i].len = intraCodes[i, 1];
			}

			cbpyCodes = H263Codec2.VlcEntry.CreateEntries(16);
			for (int i = 0; i < 16; i++)
			{
				cbpyCodes[i].code = cbpyTable[i, 0];
				cbpyCodes[i].len = cbpyTable[i, 1];
			}

			// Copies the 65 motion-table rows in order.
			mbCodeTables = H263Codec2.VlcEntry.CreateEntries(65);
			for (int i = 0; i < 65; i++)
			{
				mbCodeTables[i].code = motionCodes[i, 0];
				mbCodeTables[i].len = motionCodes[i, 1];
			}

			// Both length tables are indexed by a value from 0 to 31.
			zeroRunTable = new byte[32];
			for (byte code = 0; code < 32; code++)
			{

				zeroRunTable[code] = ComputeCodeLength(code);

			}

			rleTable = new byte[32];
			for (byte code = 0; code < 32; code++)
			{

				rleTable[code] = ComputeCoefficientBits(code);

			}

			tablesInitialized = 1;

		}


		static int ModeInterFirst = 2;
		static int ModeIntraFirst = 0;
		static int ModeIntraSecond = 1;
		static int ScanTableA = 0;

		static int ModeInterSecond = 3;
		static int ModeSkip = 4;
		static int MaxSearch = 15;
		static int CodeOne = 1;
		static int CodeTwo = 2;
		static int LevelOne = 1;
		static int LevelTwo = 2;
		static int LevelThree = 3;
		static int LevelFour = 4;
		static int LevelEight = 8;
		static int LevelTwelve = 12;


		static int SentinelB = -788;
		static int SentinelC = -896;
		static int SentinelA = -998;
		static int SentinelD = -996;

		static int ModeEnd = 5;

		static int SadLimit = 0;

		static int MinZero = 0;
		static int DefaultSearch = 32;
		static int MaxBitsPerFrame = 200;
		/// <summary>
		/// Static initializers run in textual order, so DefaultSearch is already 32 here and this
		/// evaluates to -16. Placed above DefaultSearch, it would be 0.
		/// </summary>
		static int NegativeHalfSearch = -DefaultSearch / 2;
		static int MinOne = 1;
		static int DefaultTwenty = 20;
		static int DefaultTwentyFive = 25;
		static int DefaultHundred = 100;
		static int InitialCost = 65536;
		static int DefaultNine = 9;
		static int ZeroValue = 0;

		/// <summary>
		/// The (StepX, StepY) pairs give the centre plus eight offsets within distance 2, such as
		/// (-2,0), (-1,-1) and (0,-2), forming a diamond. The secondary pair gives the centre plus
		/// the four neighbours at distance 1.
		/// </summary>
		static int[] StepX = { 0, -2, -1, 0, 1, 2, 1, 0, -1 };
		static int[] StepY = { 0, 0, -1, -2, -1, 0, 1, 2, 1 };
		static int[] SecondaryStepX = { 0, -1, 0, 1, 0 };
		static int[] SecondaryStepY = { 0, 0, -1, 0, 1 };

		Mp4.Boxes.DctTransform encoder = new Mp4.Boxes.DctTransform();
		/// <summary>
		/// This instance is static, so every encoder shares the coder that SearchBestCandidate and
		/// EvaluateCandidates call.
		/// </summary>
		static App.Boxes.QuantTables coder = new App.Boxes.QuantTables();

		static int[,] intraScanTable = {
			{4,5,5,5,5,5,5,4}, {5,5,5,5,5,5,5,5}, {5,5,6,6,6,6,5,5}, {5,5,6,6,6,6,5,5},
			{5,5,6,6,6,6,5,5}, {5,5,6,6,6,6,5,5}, {5,5,5,5,5,5,5,5}, {4,5,5,5,5,5,5,4}
		};
		static int[,] interScanTable = {
			{2,2,2,2,2,2,2,2}, {1,1,2,2,2,2,1,1}, {1,1,1,1,1,1,1,1}, {1,1,1,1,1,1,1,1},
			{1,1,1,1,1,1,1,1}, {1,1,1,1,1,1,1,1}, {1,1,2,2,2,2,1,1}, {2,2,2,2,2,2,2,2}
		};
		static int[,] chromaScanTable = {
			{2,1,1,1,1,1,1,2}, {2,2,1,1,1,1,2,2}, {2,2,1,1,1,1,2,2}, {2,2,1,1,1,1,2,2},
			{2,2,1,1,1,1,2,2}, {2,2,1,1,1,1,2,2}, {2,2,1,1,1,1,2,2}, {2,1,1,1,1,1,1,2}
		};
		static int[] zigzagScan = {
			0, 1, 5, 6, 14, 15, 27, 28, 2, 4, 7, 13, 16, 26, 29, 42,
			3, 8, 12, 17, 25, 30, 41, 43, 9, 11, 18, 24, 31, 40, 44, 53,
			10, 19, 23, 32, 39, 45, 52, 54, 20, 22, 33, 38, 46, 51, 55, 60,
			21, 34, 37, 47, 50, 56, 59, 61, 35, 36, 48, 49, 57, 58, 62, 63
		};
		/// <summary>
		/// Default scan for SearchBestCandidate and EvaluateCandidates; each entry is a row-major
		/// position in an 8x8 block.
		/// </summary>
		static int[] altScan = {
			0, 1, 8, 16, 9, 2, 3, 10, 17, 24, 32, 25, 18, 11, 4, 5,
			12, 19, 26, 33, 40, 48, 41, 34, 27, 20, 13, 6, 7, 14, 21, 28,
			35, 42, 49, 56, 57, 50, 43, 36, 29, 22, 15, 23, 30, 37, 44, 51,
			58, 59, 52, 45, 38, 31, 39, 46, 53, 60, 61, 54, 47, 55, 62, 63
		};
		static int[] fieldScan = {
			0, 1, 2, 3, 10, 11, 12, 13, 4, 5, 8, 9, 17, 16, 15, 14,
			6, 7, 19, 18, 26, 27, 28, 29, 20, 21, 24, 25, 30, 31, 32, 33,
			22, 23, 34, 35, 42, 43, 44, 45, 36, 37, 40, 41, 46, 47, 48, 49,
			38, 39, 50, 51, 56, 57, 58, 59, 52, 53, 54, 55, 60, 61, 62, 63
		};
		static int[] hScan = {
			0, 4, 6, 20, 22, 36, 38, 52, 1, 5, 7, 21, 23, 37, 39, 53,
			2, 8, 19, 24, 34, 40, 50, 54, 3, 9, 18, 25, 35, 41, 51, 55,
			10, 17, 26, 30, 42, 46, 56, 60, 11, 16, 27, 31, 43, 47, 57, 61,
			12, 15, 28, 32, 44, 48, 58, 62, 13, 14, 29, 33, 45, 49, 59, 63
		};
		/// <summary>
		/// Selected by scan mode LevelOne.
		/// </summary>
		static int[] secondaryOffsets = {
			0, 1, 2, 3, 8, 9, 16, 17, 10, 11, 4, 5, 6, 7, 15, 14,
			13, 12, 19, 18, 24, 25, 32, 33, 26, 27, 20, 21, 22, 23, 28, 29,
			30, 31, 34, 35, 40, 41, 48, 49, 42, 43, 36, 37, 38, 39, 44, 45,
			46, 47, 50, 51, 56, 57, 58, 59, 52, 53, 54, 55, 60, 61, 62, 63
		};
		/// <summary>
		/// Selected by scan mode LevelTwo.
		/// </summary>
		static int[] inverseZigzag = {
			0, 8, 16, 24, 1, 9, 2, 10, 17, 25, 32, 40, 48, 56, 57, 49,
			41, 33, 26, 18, 3, 11, 4, 12, 19, 27, 34, 42, 50, 58, 35, 43,
			51, 59, 20, 28, 5, 13, 6, 14, 21, 29, 36, 44, 52, 60, 37, 45,
			53, 61, 22, 30, 7, 15, 23, 31, 38, 46, 54, 62, 39, 47, 55, 63
		};



		/// <summary>
		/// Always throws a plain Exception carrying message.
		/// </summary>
		void ThrowError(string message)
		{
			throw new Exception(message);
		}

		/*
		 * END ERROR HANDLING
		 */


		public void SetDefaults(Model.EncoderParams parameters, int bufferSize)
		{
			/* creates a default static buffer */

			parameters.advIntra = 0;
			parameters.advPred = 0;
			parameters.BitRate = 400000;
			// The stream buffer is allocated fresh with bufferSize bytes on each call.
			parameters.bsBuffSize = bufferSize;
			parameters.bsBuffer = new byte[parameters.bsBuffSize];
			parameters.calcPSNR = 0;
			parameters.deblockFilt = 1;
			parameters.framerate = 11;
			parameters.FrameSkip = 0;
			parameters.GOBheaders = 1;
			parameters.Height = 288;
			parameters.Width = 352;
			parameters.IPicdist = 10;
			parameters.MEaccuracy = 1;
			parameters.MEalgorithm = 2;
			parameters.modQuant = 0;
			parameters.PAR_height = 11;
			parameters.PAR_width = 12;
			parameters.PPicdist = 1;
			parameters.PPicsearchHeight = 15;
			parameters.PPicsearchWidth = 15;
			parameters.quantBPic = 9;
			parameters.quantIPic = 7;
			parameters.quantPPic = 7;
			parameters.RateControl = 0;
			parameters.SceneChangeThreshold = 50;
			parameters.TimeIncrement = 1001;
			parameters.TimeResolution = 30000;
			parameters.UMV = 0;
		}


		/// <summary>
		/// Runs the checks in order and throws at the first one that fails, with its message looked
		/// up by a numeric id.
		/// </summary>
		Model.DecodeStatus ValidateParameters(Model.EncoderParams parameters)
		{
			// Width and height must each be 1..8191 and even.
			if (parameters.Width < 1 || parameters.Width > 8191)
			{
				ThrowError(Text.Tables.XorStringDecoderC.Decode(289419354));
				return Model.DecodeStatus.H263_STS_ERR_PARAM;
			}
			if ((parameters.Width & 1) == 1)
			{
				ThrowError(Text.Tables.StringTableA.GetString(289419354));
				return Model.DecodeStatus.H263_STS_ERR_PARAM;
			}
			if (parameters.Height < 1 || parameters.Height > 8191)
			{
				ThrowError(App.Metadata.Names.StringLookupB.Lookup(289419346));
				return Model.DecodeStatus.H263_STS_ERR_PARAM;
			}
			if ((parameters.Height & 1) == 1)
			{
				ThrowError(Text.Tables.XorStringDecoderB.Decode(289419356));
				return Model.DecodeStatus.H263_STS_ERR_PARAM;
			}
			// The quantizer range 1..31 is enforced only when rate control is off.
			if (parameters.RateControl == 0 && (parameters.quantIPic < 1 || parameters.quantIPic > 31))
			{
				ThrowError(Text.Tables.XorStringDecoderB.Decode(289419355));
				return Model.DecodeStatus.H263_STS_ERR_PARAM;
			}
			if (parameters.RateControl == 0 && (parameters.quantPPic < 1 || parameters.quantPPic > 31))
			{
				ThrowError(Text.Tables.XorStringDecoderB.Decode(289419354));
				return Model.DecodeStatus.H263_STS_ERR_PARAM;
			}
			if (parameters.IPicdist < 1)
			{
				ThrowError(App.Metadata.Names.StringDecoder.Decode(289419317));
				return Model.DecodeStatus.H263_STS_ERR_PARAM;
			}
			// A positive bit rate is required only when RateControl is 0 or less.
			if (parameters.RateControl <= 0 && parameters.BitRate <= 0)
			{
				ThrowError(App.Metadata.Names.StringTable.GetString(289419353));
				return Model.DecodeStatus.H263_STS_ERR_PARAM;
			}
			if (parameters.SceneChangeThreshold < 0 || parameters.SceneChangeThreshold > 100)
			{
				ThrowError(App.Metadata.Names.TextDecoder.DecodeText(289419310));
				return Model.DecodeStatus.H263_STS_ERR_PARAM;
			}
			if (parameters.TimeResolution < 1)
			{
				ThrowError(Text.Tables.XorStringDecoderC.Decode(289419353));
				return Model.DecodeStatus.H263_STS_ERR_PARAM;
			}
			if (parameters.TimeIncrement < 1)
			{
				ThrowError(Text.Tables.BoxWriter.GetString(289419332));
				return Model.DecodeStatus.H263_STS_ERR_PARAM;
			}
			// PPicdist is checked to be at least 1 before it is used as the modulo divisor, which
			// avoids a DivideByZeroException. IPicdist must then be a multiple of it: 10 with 5
			// passes, and 10 with 3 fails.
			if (parameters.PPicdist < 1)
			{
				ThrowError(Text.Tables.StringTableA.GetString(289419352));
				return Model.DecodeStatus.H263_STS_ERR_PARAM;
			}
			if ((parameters.IPicdist % parameters.PPicdist) != 0)
			{
				ThrowError(Text.Tables.BoxWriter.GetString(289419331));
				return Model.DecodeStatus.H263_STS_ERR_PARAM;
			}
			// Each search range is capped at min(1023, dimension); for example, width 352 allows
			// 1..352.
			if (parameters.PPicsearchWidth < 1 || parameters.PPicsearchWidth > base.Minimum(1023, parameters.Width))
			{
				ThrowError(App.Metadata.Names.StringLookupB.Lookup(289419345));
				return Model.DecodeStatus.H263_STS_ERR_PARAM;
			}
			if (parameters.PPicsearchHeight < 1 || parameters.PPicsearchHeight > base.Minimum(1023, parameters.Height))
			{
				ThrowError(App.Metadata.Names.StringTable.GetString(289419352));
				return Model.DecodeStatus.H263_STS_ERR_PARAM;
			}
			return Model.DecodeStatus.H263_STS_NOERR;
		}


	}

}
