/*
 * Encodes H.263-style pictures. It rebuilds macroblocks from dequantized, inverse-transformed
 * coefficients and writes them back into the reference planes. It writes motion vectors either
 * through a lookup table or a bit-built variable-length code. EncodePicture chooses I, P or B
 * coding for each frame, and helpers at the end write macroblock header fields. EncodePicture
 * depends on shared counters and indices (frameCounter, gobIndex, mbRowIndex, currentRefIndex,
 * blockBuffers) that successive calls and AdvanceFrame move forward in step.
 */
namespace App.Compression.Motion
{
	using Model;
	using H263Codec2;
	using MediaCodec.MotionCore;


	internal sealed partial class H263Encoder : H263Codec.MotionCompensator
	{
		/// <summary>
		/// The coefficients array holds six 64-entry blocks. In predicted, a 16x16 luma area starts
		/// at 0 with stride 16, and 8x8 Cb and Cr start at 256 and 320. Luma offsets 0, 8, 128 and
		/// 136 are the four quadrants, since 128 is eight rows of 16. Pattern bits 32 down to 1
		/// pick Y0 to Y3, Cb and Cr, and a block whose bit is clear keeps its prediction unchanged.
		/// </summary>
		private void EncodeBlocks(byte[] lumaPlane, int lumaOffset, byte[] cbPlane, int cbOffset, byte[] crPlane, int crOffset, byte[] predicted, short[] coefficients, int quantizer, int codedBlockPattern, int[] blockValues)
		{
			if ((codedBlockPattern & 32) != 0) { DequantizeLevels(coefficients, 0, blockValues[0], quantizer, QuantSettings.ModQuant); InverseDct(coefficients, 0); AddResidual(predicted, 0, 16, coefficients, 0, 8); }
			if ((codedBlockPattern & 16) != 0) { DequantizeLevels(coefficients, 64, blockValues[1], quantizer, QuantSettings.ModQuant); InverseDct(coefficients, 64); AddResidual(predicted, 8, 16, coefficients, 64, 8); }
			if ((codedBlockPattern & 8) != 0) { DequantizeLevels(coefficients, 128, blockValues[2], quantizer, QuantSettings.ModQuant); InverseDct(coefficients, 128); AddResidual(predicted, 128, 16, coefficients, 128, 8); }
			if ((codedBlockPattern & 4) != 0) { DequantizeLevels(coefficients, 192, blockValues[3], quantizer, QuantSettings.ModQuant); InverseDct(coefficients, 192); AddResidual(predicted, 136, 16, coefficients, 192, 8); }
			if ((codedBlockPattern & 2) != 0) { DequantizeLevels(coefficients, 256, blockValues[4], quantizer, QuantSettings.ModQuant); InverseDct(coefficients, 256); AddResidual(predicted, 256, 8, coefficients, 256, 8); }
			if ((codedBlockPattern & 1) != 0) { DequantizeLevels(coefficients, 320, blockValues[5], quantizer, QuantSettings.ModQuant); InverseDct(coefficients, 320); AddResidual(predicted, 320, 8, coefficients, 320, 8); }
			// This runs before the copy below, so the squared error compares the source planes
			// with the reconstruction before the planes are overwritten.
			if (SkipResidual != 0) { LumaBitCount += MacroblockSquaredError(lumaPlane, lumaOffset, lumaStride, predicted, 0, 16); CbBitCount += BlockSquaredError(cbPlane, cbOffset, chromaStride, predicted, 256, 8); CrBitCount += BlockSquaredError(crPlane, crOffset, chromaStride, predicted, 320, 8); }
			// Writes the reconstruction into the planes so later prediction reads decoded values,
			// not source values.
			CopyRows16(predicted, 0, 16, lumaPlane, lumaOffset, lumaStride); CopyRows8(predicted, 256, 8, cbPlane, cbOffset, chromaStride); CopyRows8(predicted, 320, 8, crPlane, crOffset, chromaStride);
		}


		/// <summary>
		/// Inter4V writes four vectors; every other type writes only the first.
		/// </summary>
		private void EncodeMotionVectors(MediaCodec.MotionCore.MotionVector[] vectors, Model.MacroBlockType type)
		{
			int count, i;
			int[] magnitudes, signs;
			int t, value, sign, mask, length, code;

			if (type == Model.MacroBlockType.Inter4V)
				count = 4;
			else
				count = 1;

			for (i = 0; i < count; i++)
			{
				// Each component is coded on its own as a magnitude with a trailing sign bit.
				if (QuantSettings.UMV > 1)
				{
					magnitudes = new int[2];
					signs = new int[2];
					signs[0] = vectors[i].dx >= 0 ? 0 : 1;
					magnitudes[0] = vectors[i].dx >= 0 ? vectors[i].dx : -vectors[i].dx;
					signs[1] = vectors[i].dy >= 0 ? 0 : 1;
					magnitudes[1] = vectors[i].dy >= 0 ? vectors[i].dy : -vectors[i].dy;

					for (t = 0; t < 2; t++)
					{
						value = magnitudes[t];
						sign = signs[t];

						if (value == 0)
						{
							BitStream.PutBits(1, 1);
						}
						else if (value == 1)
						{
							// sign << 1 in three bits gives 000 for +1 and 010 for -1.
							BitStream.PutBits(sign << 1, 3);
						}
						else
						{
							// The mask walks down to the magnitude's leading 1, and length drops
							// by 2 for each step. For value 5, mask goes 16, 8, 4 and length goes
							// 11, 9, 7.
							if (value >= 32) { mask = 2048; length = 25; }
							else { mask = 16; length = 11; }

							while ((value & mask) == 0)
							{
								length -= 2;
								mask >>= 1;
							}

							// Drops the leading 1, keeping only the lower bits for the interleaved
							// code. Continuing with 5, value becomes 1 and mask becomes 2.
							value &= mask - 1;
							mask >>= 1;

							code = 0;
							while (mask != 0)
							{
								code |= (value & mask) << 1 | mask;
								code <<= 1;
								mask >>= 1;
							}
							// For 5 the loop yields 14, the shift gives 28, and the sign makes it
							// 28 or 30, written in 7 bits.
							code <<= 1;
							code |= sign << 1;
							BitStream.PutBits(code, length);
						}
					}

					// An extra 1 bit follows only when both components equal exactly 1.
					if (vectors[i].dx == 1 && vectors[i].dy == 1)
						BitStream.PutBits(1, 1);
				}
				else
				{
					// Offsetting by 32 turns a negative component into a table index; for example,
					// dx = -3 reads entry 29.
					BitStream.PutBits(mbCodeTables[vectors[i].dx + 32].code, mbCodeTables[vectors[i].dx + 32].len);
					BitStream.PutBits(mbCodeTables[vectors[i].dy + 32].code, mbCodeTables[vectors[i].dy + 32].len);
				}
			}
		}


		#region Proposal rate control code
		 
		/// <summary>
		/// A nonzero flush drains pictures held back for B coding instead of taking a new frame.
		/// </summary>
		private Model.DecodeStatus EncodePicture(int flush)
		{
			Model.DecodeStatus status = Model.DecodeStatus.H263_STS_NOERR;
			int pictureTime = 0;
			int minimumBytes, refIndex;
			bool bufferFull = false;
			bool intervalDue = false, distanceDue = false, delayed = false;

			if (!initialized)
				return Model.DecodeStatus.H263_STS_ERR_NOTINIT;

			// The required free space in bits is codeBits, or, when resyncFlag is set, the smaller
			// of twice bitBudget and codeBits. The shift by 3 turns it into bytes, so 8000 bits
			// need 1000 bytes.
			if (resyncFlag == 0)
				minimumBytes = codeBits;
			else
				minimumBytes = base.Minimum(bitBudget * 2, codeBits);

			minimumBytes >>= 3;
			if (BitStream.GetCapacity() - BitStream.GetPosition() < minimumBytes)
				bufferFull = true;

			if (bFrameCount == 0)
			{
				if (flush != 0)
					return Model.DecodeStatus.H263_STS_NODATA;
				if (bufferFull)
					return Model.DecodeStatus.H263_STS_ERR_BUFOVER;

				if (frameCounter - lastIntraFrame >= bFrameInterval)
					intervalDue = true;

				if (!intervalDue)
				{
					status = EncodePictureOfType(Model.PictureType.PPicture, 0);
					if (frameLimit > maxMbIndex)
					{
						QuantSettings.picture_coding_type = Model.PictureType.IPicture;
						dctCoefCount = alternateQuant;
						BitStream.Reset();
						status = EncodePictureOfType(Model.PictureType.IPicture, 0);
						lastIntraFrame = frameCounter;
					}
				}
				else
				{
					status = EncodePictureOfType(Model.PictureType.IPicture, 0);
					if (status != Model.DecodeStatus.H263_STS_SKIPPED_FRAME)
						lastIntraFrame = frameCounter;
				}

				// The padded reconstruction is swapped into slot mbCols, which holds the reference
				// for the next picture.
				if (status != Model.DecodeStatus.H263_STS_SKIPPED_FRAME && bFrameInterval != 1)
				{
					PadPlanes(blockBuffers[currentRefIndex].PlaneY, blockBuffers[currentRefIndex].PlaneCb, blockBuffers[currentRefIndex].PlaneCr);
					Swap<Picture>(ref blockBuffers[mbCols], ref blockBuffers[currentRefIndex]);
				}

				QuantSettings.temporal_reference += QuantSettings.temporal_reference_increment;
				// The temporal reference wraps to 0 at 1024 when PCF is set, otherwise at 256.
				if (QuantSettings.PCF != 0)
				{
					if ((QuantSettings.temporal_reference >> 10) > 0)
						QuantSettings.temporal_reference = 0;
				}
				else if ((QuantSettings.temporal_reference >> 8) > 0)
				{
					QuantSettings.temporal_reference = 0;
				}

				currentTime += motionField.fixed_pic_time_increment;
				return status;
			}

			if (flush != 0)
			{
				// gobCount records frameCounter on the first flush call, and NODATA follows once
				// bFrameCount further frames have passed.
				if (gobCount == -1)
					gobCount = frameCounter;
				if (frameCounter >= gobCount + bFrameCount)
					return Model.DecodeStatus.H263_STS_NODATA;
				if (bufferFull)
					return Model.DecodeStatus.H263_STS_ERR_BUFOVER;

				if (frameCounter >= gobCount + bFrameCount - (gobCount - 1) % pPicDistance)
				{
					refIndex = gobIndex + 1;
					if (refIndex > 2 + bFrameCount)
						refIndex = 2;

					currentRefIndex = refIndex;
					// The time is moved back by bFrameCount increments, so the anchor coded now
					// carries its earlier time.
					pictureTime = (int)(currentTime - bFrameCount * motionField.fixed_pic_time_increment - encodedTimeHigh);
					EncodePictureOfType(Model.PictureType.PPicture, pictureTime);
					lastPictureTime = pictureTime;
					if (QuantSettings.ModuloBaseTimer != 0)
						encodedTimeHigh = currentTime - QuantSettings.pic_time_increment;

					// gobIndex cycles through 2 to 2 + bFrameCount; with bFrameCount 2 it runs 2,
					// 3, 4, 2.
					if (++gobIndex > 2 + bFrameCount)
						gobIndex = 2;

					PadPlanes(blockBuffers[currentRefIndex].PlaneY, blockBuffers[currentRefIndex].PlaneCb, blockBuffers[currentRefIndex].PlaneCr);
					Swap<Picture>(ref blockBuffers[mbCols], ref blockBuffers[currentRefIndex]);

					currentTime += motionField.fixed_pic_time_increment;
					AdvanceFrame();
					return Model.DecodeStatus.H263_STS_NOERR;
				}
			}

			if (bufferFull)
				return Model.DecodeStatus.H263_STS_ERR_BUFOVER;

			// Frames where either count divides evenly take the delayed branch, which codes a B
			// picture once more than bFrameCount frames have been seen.
			if (frameCounter % bFrameInterval == 0)
				intervalDue = true;
			if (frameCounter % pPicDistance == 0)
				distanceDue = true;
			if (intervalDue || distanceDue)
				delayed = true;

			if (delayed)
			{
				if (frameCounter > bFrameCount)
				{
					refIndex = gobIndex + 1;
					if (refIndex > 2 + bFrameCount)
						refIndex = 2;

					currentRefIndex = refIndex;
					// For example, lastPictureTime 3000, bFrameCount 2, mbRowIndex 0 and increment
					// 1000 give 1000.
					pictureTime = lastPictureTime - (bFrameCount - mbRowIndex) * motionField.fixed_pic_time_increment;
					bRefDistance = bFrameCount + 1;
					bRefOffset = mbRowIndex + 1;
					EncodePictureOfType(Model.PictureType.BPicture, pictureTime);
				}

				if (++gobIndex > 2 + bFrameCount)
					gobIndex = 2;

				// After bFrameCount delayed frames, mbRowIndex resets and the reference in
				// bRefIndex is swapped into slot mbCols.
				if (++mbRowIndex != bFrameCount)
				{
					currentRefIndex = gobIndex;
				}
				else
				{
					mbRowIndex = 0;
					Swap<Picture>(ref blockBuffers[mbCols], ref blockBuffers[bRefIndex]);
					currentRefIndex = bRefIndex;
				}
			}
			else
			{
				// All other frames are coded as P pictures against slot bRefIndex.
				currentRefIndex = bRefIndex;
				pictureTime = (int)(currentTime - encodedTimeHigh);
				EncodePictureOfType(Model.PictureType.PPicture, pictureTime);
				lastPictureTime = pictureTime;
				if (QuantSettings.ModuloBaseTimer != 0)
					encodedTimeHigh = currentTime - QuantSettings.pic_time_increment;

				if (bFrameInterval != 1)
					PadPlanes(blockBuffers[currentRefIndex].PlaneY, blockBuffers[currentRefIndex].PlaneCb, blockBuffers[currentRefIndex].PlaneCr);

				currentRefIndex = gobIndex;
			}

			currentTime += motionField.fixed_pic_time_increment;
			AdvanceFrame();

			// Early delayed frames are only stored, so they report BUFFERED.
			if (frameCounter <= bFrameCount && delayed)
				return Model.DecodeStatus.H263_STS_BUFFERED;

			return Model.DecodeStatus.H263_STS_NOERR;
		}


		#endregion


		#region Old functions were FLC is used

		/// <summary>
		/// The table holds four entries per macroblock type, indexed by type * 4 + cbpc.
		/// </summary>
		private void WriteMcbpc(Model.MacroBlockType type, int cbpc)
		{
			BitStream.PutBits(iCodeTables[(int)type * 4 + cbpc].code, iCodeTables[(int)type * 4 + cbpc].len);
		}

		/// <summary>
		/// Intra uses a 1-bit or a 3-bit code; other types use 4 or 6 bits.
		/// </summary>
		private void WriteCodingMode(Model.MacroBlockType type, int code)
		{
			if (type == Model.MacroBlockType.Intra)
			{
				if (code == 0) BitStream.PutBits(1, 1);
				else BitStream.PutBits(code, 3);
			}
			else
			{
				if (code == 0) BitStream.PutBits(1, 4);
				else BitStream.PutBits(code, 6);
			}
		}

		private void WriteQuantDelta(int delta)
		{
			// delta is matched against the values of ScanTableA and LevelTwo; any other value
			// writes 10.
			if (delta == ScanTableA)
				BitStream.PutBits(0, 1);
			else if (delta == LevelTwo)
				BitStream.PutBits(3, 2);
			else
				BitStream.PutBits(2, 2);
		}

		private void WriteCbpy(int cbpy)
		{
			BitStream.PutBits(cbpyCodes[cbpy].code, cbpyCodes[cbpy].len);
		}

		/// <summary>
		/// For types valued 2 or less, 15 - cbpy flips all four bits, so 5 (0101) becomes 10
		/// (1010).
		/// </summary>
		private void WriteInvertedCbpy(Model.MacroBlockType type, int cbpy)
		{
			if ((int)type <= 2)
			{ cbpy = 15 - cbpy; }

			BitStream.PutBits(cbpyCodes[cbpy].code, cbpyCodes[cbpy].len);
		}

		#endregion
	}
}
