/*
 * Declares the dinf box type with no fields or writing of its own.
 */
using Mp4;
using App.Boxes;
namespace App.Sampling.SampleSizes
{
    internal sealed class DataInformationBox : Box
  {
    public DataInformationBox()
      : base(BoxTypes.dinf)
    {
    }
  }
}
