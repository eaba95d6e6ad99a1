/*
 * Copies square blocks between signed-byte planes that share one row stride.
 */
using System;
namespace App.Sampling.SampleSizes
{
    internal struct BlockCopier
  {
    /// <summary>
    /// Copies an 8x8 block: eight rows of eight bytes, each row starting stride bytes after the
    /// previous one in both arrays.
    /// </summary>
    public static void CopyRow(sbyte[] destination, int destinationOffset, sbyte[] source, int sourceOffset, int stride)
    {
      for (int index = 0; index < 8; ++index)
        Array.Copy(source, sourceOffset + index * stride, destination, destinationOffset + index * stride, 8);
    }

    /// <summary>
    /// Copies a 16x16 block as four 8x8 quadrants; with stride 16 they start at offsets 0, 8, 128
    /// and 136.
    /// </summary>
    public static void CopyBlock(sbyte[] destination, int destinationOffset, sbyte[] source, int sourceOffset, int stride)
    {
      BlockCopier.CopyRow(destination, destinationOffset, source, sourceOffset, stride);
      BlockCopier.CopyRow(destination, destinationOffset + 8, source, sourceOffset + 8, stride);
      BlockCopier.CopyRow(destination, destinationOffset + 8 * stride, source, sourceOffset + 8 * stride, stride);
      BlockCopier.CopyRow(destination, destinationOffset + 8 * stride + 8, source, sourceOffset + 8 * stride + 8, stride);
    }
  }
}
