/*
 * Rebuilds the first row and column of an 8x8 block for one band and copies them, with the scaled
 * DC value, into that band's coefficient buffer.
 */
using System;
namespace App.Sampling.SampleSizes
{
    internal sealed class FrameTransformer
  {
    internal Containers.Span[] Descriptors;
    internal readonly short[][] Coefficients;
    internal int[] Shifts;
    internal int Index;
    internal int Band;
    internal bool IsCompact;
    internal bool IsSigned;
    internal bool IsActive;
    internal bool IsReversed;
    private Containers.Span[] bufferA;
    private Containers.Span[] bufferB;
    internal int Depth;
    internal Containers.Span[] Residuals;
    internal Containers.Span[] Predictions;
    internal Containers.Span Previous;
    internal Containers.Span Current;

    /// <summary>
    /// block is row-major with at least 57 entries, and each coefficient buffer needs at least 15;
    /// Shifts[band] decides whether deltas go to the first row (1), the first column (2) or
    /// neither.
    /// </summary>
    public void Transform(int quantizer, int band, short[] block, int multiplier, short[] deltas)
    {
      sbyte direction = (sbyte) this.Shifts[band];
      short[] coefficients = this.Coefficients[band];
      block[0] += deltas[0];
      coefficients[0] = (short) (block[0] * multiplier);
      // With quantizer 0 or above 34, the DC value is clamped to -2048..2047, so 100 times 30
      // gives 3000 and is stored as 2047; the product is narrowed to short before the clamp.
      if (quantizer == 0 || quantizer > 34)
        coefficients[0] = (short) Math.Min(Math.Max((int) coefficients[0], -2048), 2047);
      if (direction == 1)
      {
        for (int i = 1; i < 8; ++i)
        {
          short value = (short) (block[i] + deltas[i]);
          block[i] = value;
          coefficients[i] = value;
          // Slots 1..7 hold block[1..7], and slots 8..14 hold the column entries block[8],
          // block[16] through block[56].
          coefficients[i + 7] = block[i * 8];
        }
      }
      else if (direction == 2)
      {
        for (int i = 1; i < 8; ++i)
        {
          short value = (short) (block[i * 8] + deltas[i]);
          block[i * 8] = value;
          coefficients[i + 7] = value;
          coefficients[i] = block[i];
        }
      }
      else
      {
        for (int i = 1; i < 8; ++i)
        {
          coefficients[i] = block[i];
          coefficients[i + 7] = block[i * 8];
        }
      }
    }
  }
}
