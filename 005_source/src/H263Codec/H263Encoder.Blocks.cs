using System.Diagnostics;
using H263Codec2;

namespace H263Codec
{
    /// <summary>
    /// The block layer of the decoder: CBPY, DQUANT and INTRA_MODE, the coefficients of INTRA and INTER blocks
    /// (TCOEF, Annex I, the alternative INTER VLC of Annex S, Sorenson's escape), their reconstruction levels and
    /// scans, the inverse transform and the INTRA macroblock.
    /// </summary>
    internal partial class H263Encoder
    {
        private static readonly App.Boxes.QuantTables _coefficients = new App.Boxes.QuantTables();
        private readonly Mp4.Boxes.DctTransform _transform = new Mp4.Boxes.DctTransform();

        /// <summary>Zigzag, alternate horizontal and alternate vertical scan: the place in the block of each
        /// coefficient in the order coded.</summary>
        private static readonly int[][] _scans = {
            new int[] {
                0, 1, 8, 16, 9, 2, 3, 10, 17, 24, 32, 25, 18, 11, 4, 5, 12, 19, 26, 33, 40, 48, 41, 34, 27, 20, 13, 6, 7, 14,
                21, 28, 35, 42, 49, 56, 57, 50, 43, 36, 29, 22, 15, 23, 30, 37, 44, 51, 58, 59, 52, 45, 38, 31, 39, 46, 53,
                60, 61, 54, 47, 55, 62, 63 },
            new int[] {
                0, 1, 2, 3, 8, 9, 16, 17, 10, 11, 4, 5, 6, 7, 15, 14, 13, 12, 19, 18, 24, 25, 32, 33, 26, 27, 20, 21, 22, 23,
                28, 29, 30, 31, 34, 35, 40, 41, 48, 49, 42, 43, 36, 37, 38, 39, 44, 45, 46, 47, 50, 51, 56, 57, 58, 59, 52,
                53, 54, 55, 60, 61, 62, 63 },
            new int[] {
                0, 8, 16, 24, 1, 9, 2, 10, 17, 25, 32, 40, 48, 56, 57, 49, 41, 33, 26, 18, 3, 11, 4, 12, 19, 27, 34, 42, 50,
                58, 35, 43, 51, 59, 20, 28, 5, 13, 6, 14, 21, 29, 36, 44, 52, 60, 37, 45, 53, 61, 22, 30, 7, 15, 23, 31, 38,
                46, 54, 62, 39, 47, 55, 63 } };

        /// <summary>Table 13: CBPY (as for an INTRA macroblock) by code, code and length.</summary>
        private static readonly int[,] _cbpyCodes = {
            { 3, 4 }, { 5, 5 }, { 4, 5 }, { 9, 4 }, { 3, 5 }, { 7, 4 }, { 2, 6 }, { 11, 4 }, { 2, 5 }, { 3, 6 }, { 5, 4 },
            { 10, 4 }, { 4, 4 }, { 8, 4 }, { 6, 4 }, { 3, 2 } };

        private static readonly int[] _dquant = { -1, -2, 1, 2 };

        protected void ReportError(string message)
        {
            Debug.WriteLine("H263Decoder: " + message);
        }

        /// <summary>Reads CBPY, the coded luminance blocks of an INTRA macroblock (an INTER one codes 15 - CBPY).</summary>
        private int ReadVlcValue(ref int cbpy)
        {
            for (int value = 0; value < 16; value++)
            {
                int length = _cbpyCodes[value, 1];
                if (BitStream.PeekBits(length) == (uint)_cbpyCodes[value, 0])
                {
                    BitStream.SkipBits(length);
                    cbpy = value;
                    return SuccessCode;
                }
            }
            ReportError("no CBPY code");
            return ErrorCode;
        }

        /// <summary>Reads INTRA_MODE (Annex I): '0' DC only, '10' vertical, '11' horizontal prediction.</summary>
        private void ReadPredictorMode(ref int mode)
        {
            mode = BitStream.GetBit() == 0 ? VlcSelectorB : 1 + (int)BitStream.GetBit();
        }

        /// <summary>Reads DQUANT (2 bits) and applies it to <paramref name="quant"/>, kept within 1-31.</summary>
        private void ReadQuantizerDelta(ref int quant)
        {
            quant = ClampIntoRange(quant + _dquant[BitStream.GetBits(2)], 1, 31);
        }

        /// <summary>
        /// Reads the TCOEF events of one block from place <paramref name="start"/> of the scan on, the levels left
        /// in the block in the order read (scan VlcSelectorA) or at their places in the scan given; last is the
        /// place in the scan of the last one.
        /// </summary>
        private int ReadBlockLevels(short[] block, int offset, int start, ref int last, int intraTable, int modQuant, int scan, bool sorensonEscape)
        {
            int run = 0, level = 0, isLast = 0;
            int place = start;
            while (true)
            {
                if (sorensonEscape && BitStream.PeekBits(7) == 3)
                {
                    BitStream.SkipBits(7);
                    int wide = (int)BitStream.GetBit();
                    isLast = (int)BitStream.GetBit();
                    run = (int)BitStream.GetBits(6);
                    level = wide != 0 ? (int)BitStream.GetBits(11) << 21 >> 21 : (int)BitStream.GetBits(7) << 25 >> 25;
                }
                else if (!_coefficients.DecodeCoefficient(BitStream, intraTable, modQuant, ref run, ref level, ref isLast))
                {
                    ReportError("bad TCOEF code");
                    return ErrorCode;
                }
                place += run;
                if (place > 63)
                {
                    return ErrorCode;
                }
                block[offset + (scan < 0 ? place : _scans[scan][place])] = (short)level;
                if (isLast != 0)
                {
                    last = place;
                    return OkResult;
                }
                place++;
            }
        }

        /// <summary>The reconstruction level of an INTER coefficient (or an AC coefficient of an INTRA block):
        /// QUANT * (2 |LEVEL| + 1), less 1 for an even QUANT, kept within -2048..2047 but in modified quantisation
        /// mode.</summary>
        private int Reconstruct(int level, int quant, int modQuant)
        {
            int value = quant * (2 * Absolute(level) + 1) - (1 - (quant & 1));
            if (level < 0)
            {
                value = -value;
            }
            return modQuant != 0 ? value : ClampIntoRange(value, -2048, 2047);
        }

        /// <summary>
        /// Reads the coefficients of an INTRA block and reconstructs them in place: INTRADC and, if the block is
        /// coded, TCOEF from the second coefficient on; in advanced INTRA coding (Annex I) the DC among the others,
        /// with the INTRA TCOEF table, in the scan of the prediction mode, each 2 * QUANT * LEVEL.
        /// </summary>
        private int DecodeIntraCoefficients(short[] block, int offset, ref int last, int coded, int quant, int advIntra, int scan, int modQuant)
        {
            last = 0;
            if (advIntra == 0)
            {
                int dc = (int)BitStream.GetBits(8);
                if (dc == 0 || dc == 128)
                {
                    ReportError("bad INTRADC");
                    return ErrorCode;
                }
                block[offset] = (short)((dc == 255 ? 128 : dc) * 8);
                if (coded == 0)
                {
                    return OkResult;
                }
                if (ReadBlockLevels(block, offset, 1, ref last, 0, modQuant, scan, false) != OkResult)
                {
                    return ErrorCode;
                }
                for (int i = 1; i < 64; i++)
                {
                    if (block[offset + i] != 0)
                    {
                        block[offset + i] = (short)Reconstruct(block[offset + i], quant, modQuant);
                    }
                }
                return OkResult;
            }
            if (ReadBlockLevels(block, offset, 0, ref last, 1, modQuant, scan, false) != OkResult)
            {
                return ErrorCode;
            }
            for (int i = 0; i < 64; i++)
            {
                block[offset + i] = (short)(2 * quant * block[offset + i]);
            }
            return OkResult;
        }

        /// <summary>Reads the TCOEF of an INTER block and reconstructs them at their places of the zigzag scan.</summary>
        private int DecodeInterCoefficients(short[] block, int offset, ref int last, int quant, int modQuant)
        {
            if (ReadBlockLevels(block, offset, 0, ref last, 0, modQuant, VlcSelectorB, false) != OkResult)
            {
                return ErrorCode;
            }
            for (int i = 0; i < 64; i++)
            {
                if (block[offset + i] != 0)
                {
                    block[offset + i] = (short)Reconstruct(block[offset + i], quant, modQuant);
                }
            }
            return OkResult;
        }

        /// <summary>
        /// Alternative INTER VLC mode (Annex S): reads the levels of an INTER block with the TCOEF table; where that
        /// runs past 64 coefficients the block was coded with the INTRA TCOEF table, so the bitstream is put back
        /// for DecodeAltInterCoefficientsEscape.
        /// </summary>
        private int DecodeAltInterCoefficients(short[] coefficients, int offset, ref int last, int modQuant, int scan)
        {
            int position = BitStream.GetBytePosition();
            int bits = BitStream.GetBitPosition();
            if (ReadBlockLevels(coefficients, offset, 0, ref last, 0, modQuant, scan, false) == OkResult)
            {
                return OkResult;
            }
            BitStream.SetBytePosition(position);
            BitStream.SetBitPosition(bits);
            ClearBlockShortsAt(coefficients, offset);
            return ErrorCode;
        }

        private int DecodeAltInterCoefficientsEscape(short[] coefficients, int offset, ref int last, int advIntra, int modQuant, int scan)
        {
            return ReadBlockLevels(coefficients, offset, 0, ref last, advIntra, modQuant, scan, false);
        }

        /// <summary>Sorenson H.263 INTER block: TCOEF whose ESCAPE carries a 7- or an 11-bit LEVEL, reconstructed.</summary>
        private int ReadSorensonCoefficients(short[] block, ref int last, int quant)
        {
            if (ReadBlockLevels(block, 0, 0, ref last, 0, 0, VlcSelectorB, true) != OkResult)
            {
                return ErrorCode;
            }
            for (int i = 0; i < 64; i++)
            {
                if (block[i] != 0)
                {
                    block[i] = (short)Reconstruct(block[i], quant, 0);
                }
            }
            return OkResult;
        }

        /// <summary>Reconstructs the levels in places 0..last of an INTER block.</summary>
        private void DequantizeCoefficients(short[] coefficients, int offset, int last, int quant, int modQuant)
        {
            for (int i = offset; i <= offset + last; i++)
            {
                if (coefficients[i] != 0)
                {
                    coefficients[i] = (short)Reconstruct(coefficients[i], quant, modQuant);
                }
            }
        }

        /// <summary>Puts coefficients 0..last, in the order coded, at their places of the scan in the block.</summary>
        private void ScatterCoefficients(short[] source, int sourceOffset, short[] block, int blockOffset, int last, int scan)
        {
            for (int i = 0; i <= last; i++)
            {
                block[blockOffset + _scans[scan][i]] = source[sourceOffset + i];
            }
        }

        /// <summary>The inverse transform of an 8x8 block in place (the transform of Mp4.Boxes.DctTransform, which the
        /// encoder reconstructs with); the partial forms are the one transform of a block with coefficients only in
        /// its upper rows or upper left corner.</summary>
        private void InverseTransformFull(short[] block, int offset)
        {
            _transform.InverseDctInPlace(block, offset);
        }

        private void InverseTransformPartial(short[] block, int offset)
        {
            InverseTransformFull(block, offset);
        }

        private void InverseTransformTopRows(short[] block, int offset)
        {
            InverseTransformFull(block, offset);
        }

        /// <summary>Inverse transforms an INTRA block into the picture.</summary>
        private void ReconstructIntraBlock(short[] block, int offset, byte[] plane, int planeOffset, int stride)
        {
            _transform.StoreBlock(block, offset, stride, plane, planeOffset);
        }

        /// <summary>
        /// Decodes the six blocks of an INTRA macroblock (INTRADC and TCOEF, no advanced INTRA coding) into the
        /// planes at the offsets, the chrominance with its own QUANT.
        /// </summary>
        private int DecodeBlocks(int cbp, int quant, int chromaQuant, byte[][] planes, int[] offsets, int[] strides)
        {
            short[] block = new short[64];
            int last = 0;
            int modQuant = VideoSeq.VideoPicture.oppmodes.modQuant;
            for (int blockIndex = 0, mask = 0x20; blockIndex < 6; blockIndex++, mask >>= 1)
            {
                ClearBlockShorts(block);
                if (DecodeIntraCoefficients(block, 0, ref last, cbp & mask, blockIndex > 3 ? chromaQuant : quant, 0, VlcSelectorB, modQuant) != OkResult)
                {
                    return ErrorCode;
                }
                if ((cbp & mask) == 0)
                {
                    FillBlockBytes(planes[blockIndex], offsets[blockIndex], strides[blockIndex], (byte)(block[0] >> 3));
                }
                else
                {
                    ReconstructIntraBlock(block, 0, planes[blockIndex], offsets[blockIndex], strides[blockIndex]);
                }
            }
            return SuccessCode;
        }
    }
}
