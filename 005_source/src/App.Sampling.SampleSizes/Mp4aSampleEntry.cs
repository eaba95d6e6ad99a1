/*
 * Audio sample entry fixed to the mp4a box type, adding nothing to the AudioSampleEntry layout.
 */
using App.Boxes;
using Mp4;

namespace App.Sampling.SampleSizes
{
    internal sealed class Mp4aSampleEntry : AudioSampleEntry
    {
        public Mp4aSampleEntry()
          : base(BoxTypes.mp4a)
        {
        }
    }
}
