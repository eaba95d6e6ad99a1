/*
 * Encodes an intra picture one macroblock at a time and picks the quantiser for the next picture.
 * EncodeIntraPicture walks GOBs, macroblock rows and macroblocks in raster order, loads six 8x8
 * blocks (four luma, Cb, Cr) into a 384-entry coefficient buffer, and quantises them. With
 * AdvIntra set, EncodeIntraMacroblock subtracts a prediction taken from neighbour blocks and
 * reconstructs as it goes; otherwise ComputeResidualCost quantises and ReconstructMacroblock
 * rebuilds the planes after the coded block pattern is written. The lumaBlocks plane table, the
 * macroblocks prediction state and the SkipResidual-gated error totals are shared by these
 * methods.
 */
using System;
using System.Linq;
using MediaCodec.MotionCore;
using App.Sampling.SyncSamples;

namespace App.Compression.Motion
{
	internal sealed partial class H263Encoder : H263Codec.MotionCompensator
	{
		/// <summary>
		/// Returns a six-bit coded block pattern, block 0 in bit 5. For each block it picks a left
		/// and an above neighbour, subtracts a prediction chosen by predictionMode from the
		/// coefficients in place, quantises, then decodes a copy back into the picture plane.
		/// </summary>
		private int EncodeIntraMacroblock(int[] blockOffsets, H263Codec2.Macroblock macroblock, short[] coefficients, int[] codedCounts, int quant, int predictionMode)
		{
			// Scratch copy for decoding, so the quantised values in coefficients stay intact for
			// the later bitstream writing.
			short[] dequantised = new short[64];
			int codedBlockPattern = 0;
			// Source pixels laid out as Y0..Y3, Cb, Cr at offsets 0, 64, 128, 192, 256 and 320.
			byte[] original = new byte[6 * 64];
			//Keep a copy of the source blocks for the distortion accounting
			if (SkipResidual != 0)
			{
				CopyRows8(lumaBlocks[0], blockOffsets[0], lumaStride, original, 0, 8);
				CopyRows8(lumaBlocks[1], blockOffsets[1], lumaStride, original, 64, 8);
				CopyRows8(lumaBlocks[2], blockOffsets[2], lumaStride, original, 128, 8);
				CopyRows8(lumaBlocks[3], blockOffsets[3], lumaStride, original, 192, 8);
				CopyRows8(lumaBlocks[4], blockOffsets[4], chromaStride, original, 256, 8);
				CopyRows8(lumaBlocks[5], blockOffsets[5], chromaStride, original, 320, 8);
			}
			//Loop over the blocks
			for (int block = 0; block < 6; block++)
			{
				MacroblockPredictionState state = macroblock.block[block];
				//Initialise the start of the block
				int start = block * 64;
				// Blocks 4 and 5 are chroma and use the chroma stride; 0 to 3 use the luma stride.
				int stride;
				if (block >= 4)
				{
					stride = chromaStride;
				}
				else
				{
					stride = lumaStride;
				}
				short dcPrediction;
				short[] left = null;
				short[] above = null;
				// A negative macroblock index means there is no neighbour on that side, and left
				// or above stays null.
				int leftMb = macroblock.block[block].predAmc;
				int leftBlock = macroblock.block[block].predAb;
				int aboveMb = macroblock.block[block].predCmc;
				int aboveBlock = macroblock.block[block].predCb;
				//Fetch the prediction from the left neighbour
				if (leftMb >= 0)
				{
					// A neighbour only counts if its validPredIntra flag is set, which
					// ClearIntraPredictionFlags resets at GOB starts.
					if (macroblocks[leftMb].block[leftBlock].validPredIntra != 0)
					{
						if (macroblocks[leftMb].block[leftBlock].dct_acA != null)
						{
							left = macroblocks[leftMb].block[leftBlock].dct_acA;
						}
					}
				}
				//Fetch the prediction from the upper neighbour
				if (aboveMb >= 0)
				{
					if (macroblocks[aboveMb].block[aboveBlock].validPredIntra != 0)
					{
						if (macroblocks[aboveMb].block[aboveBlock].dct_acA != null)
						{
							above = macroblocks[aboveMb].block[aboveBlock].dct_acC;
						}
					}
				}

				// Example: left DC 1000 and above DC 1003 give (2003 + 1) >> 1 = 1002; addition
				// binds tighter than the shift, so the mean rounds half up.
				if (predictionMode == ScanTableA)
				{
					if (left != null)
					{
						if (above != null)
						{
							//Compute the mean prediction as the average of [l][0] and [u][0]
							dcPrediction = (short)(left[0] + above[0] + 1 >> 1);
						}
						else
						{
							//Compute the mean prediction as [l][0]
							dcPrediction = left[0];
						}
					}
					else if (above != null)
					{
						//Compute the mean prediction as [u][0]
						dcPrediction = above[0];
					}
					else
					{
						//Without neighbours the prediction is the mid level (1024)
						dcPrediction = 1024;
					}
					// The DC now holds the residual that gets quantised and coded.
					coefficients[start] = (short)(coefficients[start] - dcPrediction);
				}
				else if (predictionMode == LevelTwo)
				{
					//Adjust the first column of coefficients, using [l]
					if (left != null)
					{
						for (int i = 0; i < 8; i++)
						{
							// Stepping by 8 walks down the first column of the 8x8 block.
							coefficients[start + i * 8] = (short)(coefficients[start + i * 8] - left[i]);
						}
					}
					else//Subtract 1024 from the DC coefficient
					{
						coefficients[start] = (short)(coefficients[start] - 1024);
					}
				}
				else
				{
					//Adjust the first row of coefficients, using [u]
					if (above != null)
					{
						for (int i = 0; i < 8; i++)
						{
							// Stepping by 1 walks along the first row of the block.
							coefficients[start + i] = (short)(coefficients[start + i] - above[i]);
						}
					}
					else//Subtract 1024 from the DC coefficient
					{
						coefficients[start] = (short)(coefficients[start] - 1024);
					}
				}

				//Quantise the block
				this.EncodeBlockCoefficients(coefficients, start, quant, ref codedCounts[block], 1, this.QuantSettings.ModQuant);
				//Save the flag for this block
				if (codedCounts[block] != 0)
				{
					//block 0 => 100000, 1 => 010000, 2 => 001000, 3 => 000100, 4 => 000010, 5 => 000001
					codedBlockPattern |= 32 >> block;
				}
				// EncodeBlockCoefficients has updated codedCounts[block], so the decode below sees
				// the final count.
				base.CopyShorts(coefficients, start, dequantised, 0, 64);
				// The decoded block is written into the plane at blockOffsets[block], so later
				// macroblocks and the error pass see reconstructed pixels.
				this.DecodeBlockCoefficients(lumaBlocks[block], blockOffsets[block], stride, dequantised, state, quant, codedCounts[block], predictionMode, codedCounts[block]);
			}

			if (SkipResidual != 0)
			{
				// Squared error between reconstructed and saved source pixels is added per
				// component.
				LumaBitCount += this.BlockSquaredError(lumaBlocks[0], blockOffsets[0], lumaStride, original, 0, 8);
				LumaBitCount += this.BlockSquaredError(lumaBlocks[1], blockOffsets[1], lumaStride, original, 64, 8);
				LumaBitCount += this.BlockSquaredError(lumaBlocks[2], blockOffsets[2], lumaStride, original, 128, 8);
				LumaBitCount += this.BlockSquaredError(lumaBlocks[3], blockOffsets[3], lumaStride, original, 192, 8);

				CbBitCount += this.BlockSquaredError(lumaBlocks[4], blockOffsets[4], chromaStride, original, 256, 8);
				CrBitCount += this.BlockSquaredError(lumaBlocks[5], blockOffsets[5], chromaStride, original, 320, 8);
			}

			return codedBlockPattern;
		}

		//Mismatch detected => invalidate the intra predictions involved
		private void ClearIntraPredictionFlags(int macroblockIndex)
		{
			// Clears validPredIntra on the above neighbours of blocks 0, 1, 4 and 5, the blocks on
			// the macroblock's top edge. The indices are used without a check for -1, so it is
			// only called when atGobStart is true, which excludes row 0.
			int cmc = macroblocks[macroblockIndex].block[0].predCmc;
			int cb = macroblocks[macroblockIndex].block[0].predCb;
			macroblocks[cmc].block[cb].validPredIntra = 0;

			cmc = macroblocks[macroblockIndex].block[1].predCmc;
			cb = macroblocks[macroblockIndex].block[1].predCb;
			macroblocks[cmc].block[cb].validPredIntra = 0;

			cmc = macroblocks[macroblockIndex].block[4].predCmc;
			cb = macroblocks[macroblockIndex].block[4].predCb;
			macroblocks[cmc].block[cb].validPredIntra = 0;

			cmc = macroblocks[macroblockIndex].block[5].predCmc;
			cb = macroblocks[macroblockIndex].block[5].predCb;
			macroblocks[cmc].block[cb].validPredIntra = 0;
		}

		/// <summary>
		/// Each macroblock is loaded, quantised, signalled with its mode and pattern, passed to
		/// InverseQuantizeBlocks and, in the plain path, reconstructed; FinishPicture runs once
		/// after the last GOB.
		/// </summary>
		private void EncodeIntraPicture()
		{
			// Six 8x8 blocks of 64 coefficients each.
			short[] coefficients = new short[384];
			int[] blockOffsets = new int[6];
			int[] codedCounts = new int[6];
			int mb;
			// Kept across macroblocks and updated by reference in SelectIntraPrediction.
			int predictionMode = 0;
			int gobFirstMb;
			int quant, cbp;

			//Initialisations
			mb = 0;
			// Holds the first macroblock row of the current GOB; it stays 0 unless GOB headers are
			// written, and atGobStart is then never true.
			gobFirstMb = 0;

			//GOB number modifications
			QuantSettings.GobNumber = 1;

			//picture header PQUANT
			quant = QuantSettings.PicQuant;

			//Initialise the block slice buffer pointers
			lumaBlocks[0] = lumaBlocks[1] = lumaBlocks[2] = lumaBlocks[3] = blockBuffers[this.currentRefIndex].PlaneY;
			// Entries 0 to 3 all point at the Y plane and differ only by offset; Cb and Cr have
			// their own arrays.
			lumaBlocks[4] = blockBuffers[this.currentRefIndex].PlaneCb;
			lumaBlocks[5] = blockBuffers[this.currentRefIndex].PlaneCr;

			//Loop over the group of blocks (gobs)
			for (int gob = 0; gob < QuantSettings.num_gobs_in_pic; gob++)
			{
				// GOB headers are written only when rateAccumulator is non-zero and never for the
				// first GOB.
				if (rateAccumulator != 0 && gob != 0)
				{
					WriteGobHeader(gob);
					gobFirstMb = gob * QuantSettings.num_MBrows_in_gob;
				}

				for (int row = 0; row < QuantSettings.num_MBrows_in_gob; row++)
				{
					// Example: two rows per GOB, gob 3, row 1 gives mbRow 7.
					int mbRow = gob * QuantSettings.num_MBrows_in_gob + row;

					bool atGobStart = mbRow == gobFirstMb && mbRow != 0;

					// Each macroblock row spans 16 luma rows and 8 chroma rows; Cb and Cr share
					// one offset because they are separate planes with the same layout.
					int lumaOffset = bitsWritten + mbRow * 16 * lumaStride;
					int cbOffset = chromaOrigin + mbRow * 8 * chromaStride;
					int crOffset = cbOffset;

					for (int i = 0; i < blockCount; i++)
					{
						//initialise mv for calculating predictions
						macroblocks[mb].mv[0].dx = macroblocks[mb].mv[0].dy = 0;

						// The macroblock is flagged intra before prediction so its neighbours can
						// see it.
						this.SetBlockIntraFlags(macroblocks[mb], 1);

						LoadIntraBlocks(lumaOffset, cbOffset, crOffset, coefficients);

						if (QuantSettings.AdvIntra != 0)
						{
							// The four luma blocks are the top-left, top-right, bottom-left and
							// bottom-right 8x8 quadrants.
							blockOffsets[0] = lumaOffset;
							blockOffsets[1] = lumaOffset + 8;
							blockOffsets[2] = lumaOffset + 8 * lumaStride;
							blockOffsets[3] = lumaOffset + 8 * lumaStride + 8;
							blockOffsets[4] = cbOffset;
							blockOffsets[5] = crOffset;

							if (atGobStart)
							{
								ClearIntraPredictionFlags(mb);
							}

							this.SelectIntraPrediction(macroblocks[mb], coefficients, ref predictionMode);
							cbp = EncodeIntraMacroblock(blockOffsets, macroblocks[mb], coefficients, codedCounts, quant, predictionMode);
						}
						else
						{
							// The plain path always uses the DC-only mode, which
							// InverseQuantizeBlocks then receives.
							predictionMode = ScanTableA;
							cbp = this.ComputeResidualCost(coefficients, codedCounts, quant);
						}

						// The low two bits of cbp are the chroma blocks; cbp >> 2 below leaves the
						// four luma bits.
						this.WriteCodingMode(Model.MacroBlockType.Intra, cbp & 3);

						if (QuantSettings.AdvIntra != 0)
						{
							WriteQuantDelta(predictionMode);
						}
						WriteCbpy(cbp >> 2);
						this.InverseQuantizeBlocks(coefficients, cbp, codedCounts, predictionMode);

						// The advanced path has already reconstructed inside
						// EncodeIntraMacroblock; the plain path does it here, after the pattern
						// and coefficients are written, since reconstruction changes them in
						// place.
						if (QuantSettings.AdvIntra == 0 && (bFrameInterval != 1 || SkipResidual != 0))
						{
							ReconstructMacroblock(lumaOffset, cbOffset, crOffset, coefficients, quant, cbp, codedCounts);
						}

						// A macroblock is 16 luma and 8 chroma samples wide; mb keeps counting
						// across rows and GOBs.
						lumaOffset += 16;  //Increment lum. ref to next MB
						cbOffset += 8;  //Increment Cb ref to next MB
						crOffset += 8;  //Increment Cr ref to next MB

						mb++;
					}
				}
			}
			FinishPicture();
		}

		/// <summary>
		/// Rebuilds the macroblock in the picture planes from quantised coefficients, changing
		/// coefficients and codedCounts in place.
		/// </summary>
		private void ReconstructMacroblock(int lumaOffset, int cbOffset, int crOffset, short[] coefficients, int quant, int cbp, int[] codedCounts)
		{
			byte[] original = new byte[6 * 64];
			//Keep a copy of the source blocks for the distortion accounting
			if (SkipResidual != 0)
			{
				// The whole 16x16 luma area goes to offsets 0 to 255 in one copy.
				CopyRows16(lumaBlocks[0], lumaOffset, lumaStride, original, 0, 16);
				CopyRows8(lumaBlocks[4], cbOffset, chromaStride, original, 256, 8);
				CopyRows8(lumaBlocks[5], crOffset, chromaStride, original, 320, 8);
			}

			//Scale the DC coefficients back and drop them from the coefficient counts
			for (int start = 0, block = 0; start < 384; start += 64, block++)
			{
				// A non-zero DC is scaled by eight and left out of the count passed to
				// ReconstructResidual; a zero DC leaves the count unchanged.
				if (coefficients[start] != 0)
				{
					coefficients[start] = (short)(coefficients[start] << 3);
					codedCounts[block]--;
				}
			}

			// A block whose cbp bit is clear gets no residual and is filled flat with its DC.
			if ((cbp & 0x20) != 0)
			{
				this.ReconstructResidual(coefficients, 0, codedCounts[0], quant, 0, this.QuantSettings.ModQuant);
				this.StoreBlock(coefficients, 0, lumaStride, lumaBlocks[0], lumaOffset);
			}
			else
			{
				// The fill value is the scaled DC shifted back, for example 16 becomes 128 and
				// returns to 16, truncated to a byte.
				this.FillBlockBytes(lumaBlocks[0], lumaOffset, lumaStride, (byte)(coefficients[0] >> 3));
			}

			if ((cbp & 0x10) != 0)
			{
				this.ReconstructResidual(coefficients, 64, codedCounts[1], quant, 0, this.QuantSettings.ModQuant);
				this.StoreBlock(coefficients, 64, lumaStride, lumaBlocks[0], lumaOffset + 8);
			}
			else
			{
				this.FillBlockBytes(lumaBlocks[0], lumaOffset + 8, lumaStride, (byte)(coefficients[64] >> 3));
			}

			if ((cbp & 0x8) != 0)
			{
				this.ReconstructResidual(coefficients, 128, codedCounts[2], quant, 0, this.QuantSettings.ModQuant);
				this.StoreBlock(coefficients, 128, lumaStride, lumaBlocks[0], lumaOffset + 8 * lumaStride);
			}
			else
			{
				this.FillBlockBytes(lumaBlocks[0], lumaOffset + 8 * lumaStride, lumaStride, (byte)(coefficients[128] >> 3));
			}

			if ((cbp & 0x4) != 0)
			{
				this.ReconstructResidual(coefficients, 192, codedCounts[3], quant, 0, this.QuantSettings.ModQuant);
				this.StoreBlock(coefficients, 192, lumaStride, lumaBlocks[0], lumaOffset + 8 * lumaStride + 8);
			}
			else
			{
				this.FillBlockBytes(lumaBlocks[0], lumaOffset + 8 * lumaStride + 8, lumaStride, (byte)(coefficients[192] >> 3));
			}

			if ((cbp & 0x2) != 0)
			{
				this.ReconstructResidual(coefficients, 256, codedCounts[4], quant, 0, this.QuantSettings.ModQuant);
				this.StoreBlock(coefficients, 256, chromaStride, lumaBlocks[4], cbOffset);
			}
			else
			{
				this.FillBlockBytes(lumaBlocks[4], cbOffset, chromaStride, (byte)(coefficients[256] >> 3));
			}

			if ((cbp & 0x1) != 0)
			{
				this.ReconstructResidual(coefficients, 320, codedCounts[5], quant, 0, this.QuantSettings.ModQuant);
				this.StoreBlock(coefficients, 320, chromaStride, lumaBlocks[5], crOffset);
			}
			else
			{
				this.FillBlockBytes(lumaBlocks[5], crOffset, chromaStride, (byte)(coefficients[320] >> 3));
			}

			if (SkipResidual != 0)
			{
				// Luma error is taken over the 16x16 area in one call, matching the single copy
				// above.
				LumaBitCount += this.MacroblockSquaredError(lumaBlocks[0], lumaOffset, lumaStride, original, 0, 16);
				CbBitCount += this.BlockSquaredError(lumaBlocks[4], cbOffset, chromaStride, original, 256, 8);
				CrBitCount += this.BlockSquaredError(lumaBlocks[5], crOffset, chromaStride, original, 320, 8);
			}
		}

		/// <summary>
		/// Walks the six blocks with mask running 32, 16, 8, 4, 2, 1 to match the cbp bit order. In
		/// the plain path each DC goes through EmitSymbol first and the DC is left out of the
		/// count; in the advanced path the full count and the chosen predictionMode are passed.
		/// </summary>
		private void InverseQuantizeBlocks(short[] coefficients, int cbp, int[] codedCounts, int predictionMode)
		{
			int mask = 32;
			if (QuantSettings.AdvIntra == 0)
			{
				for (int block = 0; block < 6; block++)
				{
					// A non-zero result stops the loop, and the remaining blocks are left
					// unprocessed.
					if (EmitSymbol(coefficients[block * 64]) != 0)
					{
						return;
					}
					if ((cbp & mask) != 0)
					{
						SearchBestCandidate(coefficients, block * 64, codedCounts[block] - 1, 0, QuantSettings.ModQuant, ScanTableA);
					}
					mask >>= 1;
				}
			}
			else
			{
				for (int block = 0; block < 6; block++)
				{
					if ((cbp & mask) != 0)
					{
						SearchBestCandidate(coefficients, block * 64, codedCounts[block], 1, QuantSettings.ModQuant, predictionMode);
					}
					mask >>= 1;
				}
			}
		}

		/// <summary>
		/// Quantises all six blocks in place, passing 0 where the advanced path passes 1, then
		/// ComputeMaskAbove turns the six counts into the pattern.
		/// </summary>
		private int ComputeResidualCost(short[] coefficients, int[] codedCounts, int quant)
		{
			//Create an output array of quantised coefficents
			EncodeBlockCoefficients(coefficients, 0, quant, ref codedCounts[0], 0, QuantSettings.ModQuant);
			EncodeBlockCoefficients(coefficients, 64, quant, ref codedCounts[1], 0, QuantSettings.ModQuant);
			EncodeBlockCoefficients(coefficients, 128, quant, ref codedCounts[2], 0, QuantSettings.ModQuant);
			EncodeBlockCoefficients(coefficients, 192, quant, ref codedCounts[3], 0, QuantSettings.ModQuant);
			EncodeBlockCoefficients(coefficients, 256, quant, ref codedCounts[4], 0, QuantSettings.ModQuant);
			EncodeBlockCoefficients(coefficients, 320, quant, ref codedCounts[5], 0, QuantSettings.ModQuant);

			ComputeMaskAbove(out int cbp, codedCounts, 1);
			return cbp;
		}

		/// <summary>
		/// Sets the quantiser for the next picture from the current one, a running rate estimate
		/// and the buffer fullness. With rateLoopActive at 0 it first updates the running averages,
		/// and for B pictures it only derives nextQuant.
		/// </summary>
		private void UpdateRateControl()
		{
			double bufferFullness;
			double linearTargetBits;
			int targetQuant;

			headerFlag = 0;
			//rate control accounting
			bitsSpent += bitBudget;
			Model.PictureType pictureType = QuantSettings.picture_coding_type;

			if (pictureType == Model.PictureType.IPicture)
			{
				targetQuant = dctCoefCount;
			}
			else if (pictureType == Model.PictureType.BPicture)
			{
				targetQuant = nextQuant;
			}
			else
			{
				targetQuant = alternateQuant;
			}

			if (rateLoopActive == 0)
			{
				// Running average toward 1/targetQuant: any 0.1, targetQuant 5 and gobHeaderBits 4
				// give 0.1 + (0.2 - 0.1) / 4 = 0.125, clamped to 1/31..1.
				any += (float)((1d / targetQuant - any) / gobHeaderBits);
				any = (float)ClampToRange(any, 1d / 31d, 1d);

				if (pictureType != Model.PictureType.IPicture || bFrameInterval < 5)
				{
					psnrLuma += (frameSize - psnrLuma) / psnrFrames;
				}

				if (pictureType == Model.PictureType.BPicture)
				{
					// Example: alternateQuant 10 gives (50 >> 2) + 1 = 13, kept within 3..31.
					targetQuant = (alternateQuant * 5 >> 2) + 1;
					targetQuant = ClampIntoRange(targetQuant, 3, 31);
					nextQuant = targetQuant;
					return;
				}
			}

			double scale = Math.Pow((double)(bitBudget / psnrLuma), 1.5);
			linearTargetBits = any * scale;
			bufferFullness = (bitsTotal - (double)bitsSpent) / mbCount / bitBudget;

			// Returns with headerFlag set and all quantiser state unchanged when mvPredY is set,
			// the buffer is over 1.05 and the quantiser is already 31.
			if (mvPredY != 0 && bufferFullness > 1.05 && targetQuant == 31)
			{
				headerFlag = 1;
				return;
			}

			// Fullness is clamped to -1..1 and moves the estimate toward 1/31: 0.2 at fullness 0.5
			// becomes about 0.116.
			bufferFullness = ClampToRange(bufferFullness, -1d, 1d);
			linearTargetBits += (1d / 31d - linearTargetBits) * bufferFullness;
			// The floor 1/31 keeps the quantiser at 31 or below; the cap 0.5 keeps it at 2 or
			// above unless fullness is -0.05 or lower.
			linearTargetBits = RaiseToMinimum(linearTargetBits, 1d / 31d);
			if (bufferFullness > -0.05)
			{
				linearTargetBits = CapToLimit(linearTargetBits, 0.5);
			}
			else
			{
				linearTargetBits = CapToLimit(linearTargetBits, 1d);
			}

			// Rounds the inverse: 0.116 gives 8.62 + 0.5, truncated to 9.
			targetQuant = (int)(1d / linearTargetBits + 0.5);
			//limit the change of the quantiser between pictures
			if (targetQuant >= quantEstimate + 3)
			{
				// With quantEstimate 6, 9 or more becomes 8 and 8 becomes 7; 3 or less becomes 4
				// and 4 becomes 5.
				targetQuant = quantEstimate + 2;
			}
			else if (targetQuant > quantEstimate + 1)
			{
				targetQuant = quantEstimate + 1;
			}
			else if (targetQuant <= quantEstimate - 3)
			{
				targetQuant = quantEstimate - 2;
			}
			else if (targetQuant < quantEstimate - 1)
			{
				targetQuant = quantEstimate - 1;
			}

			//constrain refreshed / modified pic_quant
			targetQuant = ClampIntoRange(targetQuant, 4, 31);
			quantEstimate = dctCoefCount = alternateQuant = targetQuant;
		}
	}
}
