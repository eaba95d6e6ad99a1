// The files name the one box-type enum plainly, as IsoMedia.BoxTypes and as Mp4.Types.BoxTypes;
// the handler kind plainly and as Mp4.Types.HandlerKind. These aliases let every one of them reach the same type.
global using BoxTypes = Mp4.Types.BoxTypes;
global using HandlerKind = Mp4.Types.HandlerKind;
global using IsoMedia = Mp4.Types;

namespace Mp4.Types
{
    /// <summary>
    /// ISO base media box types; each value is the box's four-character code.
    /// </summary>
    internal enum BoxTypes : uint
    {
        /// <summary>
        /// The code is read big-endian: avc1 is 0x61 'a', 0x76 'v', 0x63 'c', 0x31 '1'.
        /// </summary>
        avc1 = 0x61766331,
        avcC = 0x61766343,
        btrt = 0x62747274,
        cprt = 0x63707274,
        ctts = 0x63747473,
        d263 = 0x64323633,
        damr = 0x64616D72,
        dinf = 0x64696E66,
        dref = 0x64726566,
        esds = 0x65736473,
        ftyp = 0x66747970,
        hdlr = 0x68646C72,
        hmhd = 0x686D6864,
        mdat = 0x6D646174,
        mdhd = 0x6D646864,
        mdia = 0x6D646961,
        minf = 0x6D696E66,
        moov = 0x6D6F6F76,
        /// <summary>
        /// This code's first byte is 0x2E, a full stop, ahead of 'mp3'.
        /// </summary>
        mp3 = 0x2E6D7033,
        mp4a = 0x6D703461,
        mp4s = 0x6D703473,
        mp4v = 0x6D703476,
        s263 = 0x73323633,
        samr = 0x73616D72,
        sawb = 0x73617762,
        sawp = 0x73617770,
        smhd = 0x736D6864,
        stbl = 0x7374626C,
        stco = 0x7374636F,
        stsc = 0x73747363,
        stsd = 0x73747364,
        stsh = 0x73747368,
        stss = 0x73747373,
        stsz = 0x7374737A,
        stts = 0x73747473,
        tkhd = 0x746B6864,
        trak = 0x7472616B,
        /// <summary>
        /// Three-letter names still take four bytes; url and urn end in a space, 0x20.
        /// </summary>
        url = 0x75726C20,
        urn = 0x75726E20,
        vmhd = 0x766D6864,
    }

    internal enum HandlerKind
    {
        Video,
        Sound
    }

    /// <summary>
    /// objectTypeIndication of a DecoderConfigDescriptor (ISO/IEC 14496-1).
    /// </summary>
    internal enum ObjectTypeIndication : byte
    {
        /// <summary>
        /// The names spell 14996 as they stand; only the values 0x20 and 0x40 reach the descriptor.
        /// </summary>
        Visual_14996_2 = 0x20,
        Audio_14996_3 = 0x40
    }

    /// <summary>
    /// streamType of a DecoderConfigDescriptor (ISO/IEC 14496-1).
    /// </summary>
    internal enum StreamTypeCode : byte
    {
        VisualStream = 0x04,
        AudioStream = 0x05
    }
}
