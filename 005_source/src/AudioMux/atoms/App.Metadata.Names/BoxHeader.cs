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
      byte[] numArray = new byte[13];
      uint num = 0U;
      byte flags = 0;
      if (this.hasAudio)
        flags |= 4;
      if (this.hasVideo)
        flags |= 1;
      NalUnits.ByteWriter.WriteChars(numArray, ref num, this.id);
      NalUnits.ByteWriter.WriteByte(numArray, ref num, this.Version);
      NalUnits.ByteWriter.WriteByte(numArray, ref num, flags);
      NalUnits.ByteWriter.WriteInt32(numArray, ref num, this.DataOffset);
      NalUnits.ByteWriter.WriteInt32(numArray, ref num, this.PreviousTag);
      return numArray;
    }
  }
}
