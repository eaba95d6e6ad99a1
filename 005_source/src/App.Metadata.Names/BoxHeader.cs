/*
 * Holds a small header record and packs it into a fixed 13-byte array: the id characters, the
 * version byte, a flags byte from the audio and video switches, then DataOffset and PreviousTag,
 * each written at the running offset.
 */
namespace App.Metadata.Names
{
    internal sealed class BoxHeader
  {
    public string id;
    public bool hasAudio;
    public bool hasVideo;
    public byte Version;
    public int DataOffset;
    public int PreviousTag;
    
    public BoxHeader()
    {
      this.Version = 1;
      this.DataOffset = 9;
      this.PreviousTag = 0;
      this.id = StringDecoder.Decode(289419279);
    }
    
    public byte[] Serialize()
    {
      byte[] buffer = new byte[13];
      uint offset = 0U;
      // Audio sets the 4 bit and video the 1 bit, so both give 5 and neither gives 0.
      byte flags = 0;
      if (this.hasAudio)
        flags |= 4;
      if (this.hasVideo)
        flags |= 1;
      NalUnits.ByteWriter.WriteChars(buffer, ref offset, this.id);
      NalUnits.ByteWriter.WriteByte(buffer, ref offset, this.Version);
      NalUnits.ByteWriter.WriteByte(buffer, ref offset, flags);
      NalUnits.ByteWriter.WriteInt32(buffer, ref offset, this.DataOffset);
      NalUnits.ByteWriter.WriteInt32(buffer, ref offset, this.PreviousTag);
      return buffer;
    }
  }
}
