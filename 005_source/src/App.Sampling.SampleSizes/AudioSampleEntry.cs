/*
 * Writes the audio fields of a sample entry (zero reserved words, channel count, sample size, two
 * zero 16-bit words, sample rate), then passes them to SampleEntry so its header comes first.
 */
using App.Boxes;
using App.Sampling.CompositionOffsets;
using Containers;
using Mp4;
namespace App.Sampling.SampleSizes
{
    internal class AudioSampleEntry : SampleEntry
  {
    public ushort ChannelCount = 2;
    public ushort SampleSize = 16;
    public AudioPacketInfo QtSoundDescV1;
    public ushort QtVersion;
    public ushort QtRevision;
    public string QtVendor;
    public short QtCompressionID;
    public ushort QtPacketSize;
    public uint SampleRate;

    public AudioSampleEntry(BoxTypes type)
      : base(type)
    {
    }

    public override BoxWriter Write(BoxWriter content)
    {
      BoxWriter writer = new BoxWriter();
      writer.WriteRepeatedUInt32(2, 0U);
      writer.WriteUInt16(this.ChannelCount);
      writer.WriteUInt16(this.SampleSize);
      writer.WriteRepeatedUInt16(1, 0);
      writer.WriteRepeatedUInt16(1, 0);
      // The rate is stored as 16.16 fixed point, so 44100 becomes 2890137600; rates of 65536 or
      // more lose their high bits in the shift.
      writer.WriteUInt32(this.SampleRate << 16);
      writer.AppendTo(content);
      return base.Write(writer);
    }
  }
}
