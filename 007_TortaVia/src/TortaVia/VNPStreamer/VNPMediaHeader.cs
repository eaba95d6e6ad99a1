/*
 * Builds the headers that come before media, talk and firmware data and reads fields from received
 * bytes at fixed offsets with BitConverter. VNPMediaHeader both builds and parses a header. The
 * video and audio classes only parse a header that starts at index 0 of their array, and the
 * firmware classes only serialize a length. Each GetSize gives the byte count a caller steps over
 * to reach the next part.
 */
using System;

namespace SELRELIA.DRAMEREL.VNPStreamer
{
    // ----------------------------------
    // The headers on the media, talk and firmware-upgrade sockets, little-endian:
    // [VNPMediaHeader][MediaVideoHeader | MediaAudioHeader | VNPFirmwareUploadHeader VNPFileDataHeader][data]
    // ----------------------------------

    // VNPMediaHeader : [0] direction, [1] MediaType, [2] marker (talk 0, firmware 1), [4..7] media session id,
    //   [8..11] payload length
    public class VNPMediaHeader
    {
        /// <summary>
        /// The array starts zeroed, and the constructor never sets bytes 1 and 3, so an outgoing
        /// header carries MediaType 0.
        /// </summary>
        private byte[] _abytHeader = new byte[GetSize()];

        public VNPMediaHeader(Int32 mediaSessionID, CmdResDirection direction, Int32 marker, Int32 length)
        {
            // The casts keep only the low byte, so a marker of 257 is sent as 1.
            _abytHeader[0] = (byte)direction;
            _abytHeader[2] = (byte)marker;
            BitConverter.GetBytes(mediaSessionID).CopyTo(_abytHeader, 4);
            BitConverter.GetBytes(length).CopyTo(_abytHeader, 8);
        }

        public static Int32 GetSize()
        {
            return 12;
        }

        /// <summary>
        /// Returns the field array itself rather than a copy, so a caller's changes alter this
        /// header.
        /// </summary>
        public byte[] ToByte()
        {
            return _abytHeader;
        }

        /// <summary>
        /// Compares only the session id at offset + 4; BitConverter throws if fewer than 4 bytes
        /// remain there.
        /// </summary>
        public static bool CheckValid(byte[] abytBuffer, Int32 offset, Int32 mediaSessionID)
        {
            return BitConverter.ToInt32(abytBuffer, offset + 4) == mediaSessionID;
        }

        /// <summary>
        /// Returns the value as read, so a negative or very large length passes through unchanged.
        /// </summary>
        public static Int32 GetPayloadLength(byte[] abytBuffer, Int32 offset)
        {
            return BitConverter.ToInt32(abytBuffer, offset + 8);
        }

        public static MediaType GetMediaType(byte[] abytBuffer, Int32 offset)
        {
            return (MediaType)abytBuffer[offset + 1];
        }
    }

    // MediaVideoHeader : [0] CodecType, [1] FrameType, [4..7] frame size, [8] GOP size, [12..15] time stamp (ms),
    //   frame time [16..17] year, [18] month, [19] day, [20] hour, [21] minute, [22] second
    public class MediaVideoHeader
    {
        public static Int32 GetSize()
        {
            return 24;
        }

        public static CodecType GetCodecType(byte[] abytHeader)
        {
            return (CodecType)abytHeader[0];
        }

        public static FrameType GetFrameType(byte[] abytHeader)
        {
            return (FrameType)abytHeader[1];
        }

        public static Int32 GetFrameSize(byte[] abytHeader)
        {
            return BitConverter.ToInt32(abytHeader, 4);
        }

        /// <summary>
        /// These are unsigned milliseconds, so the value wraps after 2^32 ms, about 49.7 days.
        /// </summary>
        public static uint GetTimeStamp(byte[] abytHeader)
        {
            return BitConverter.ToUInt32(abytHeader, 12);
        }

        /// <summary>
        /// The year is an unsigned 16-bit value, the other fields are single bytes, and byte 23 is
        /// never read.
        /// </summary>
        public static void GetFrameTime(byte[] abytHeader, out int year, out int month, out int day, out int hour, out int minute, out int second)
        {
            year = BitConverter.ToUInt16(abytHeader, 16);
            month = abytHeader[18];
            day = abytHeader[19];
            hour = abytHeader[20];
            minute = abytHeader[21];
            second = abytHeader[22];
        }

        /// <summary>
        /// The 00 format pads month through second to two digits but not the year, and gop is the
        /// raw byte at index 8.
        /// </summary>
        public static string ToString(byte[] abytHeader)
        {
            return String.Format("Video {0} {1} size={2} gop={3} ts={4} time={5}-{6:00}-{7:00} {8:00}:{9:00}:{10:00}",
                GetCodecType(abytHeader), GetFrameType(abytHeader), GetFrameSize(abytHeader), abytHeader[8],
                GetTimeStamp(abytHeader), BitConverter.ToUInt16(abytHeader, 16), abytHeader[18], abytHeader[19],
                abytHeader[20], abytHeader[21], abytHeader[22]);
        }
    }

    // MediaAudioHeader : [0] CodecType, [4..7] frame size, [8..11] time stamp (ms)
    public class MediaAudioHeader
    {
        public static Int32 GetSize()
        {
            return 12;
        }

        public static string ToString(byte[] abytHeader)
        {
            // The audio time stamp sits at offset 8, four bytes earlier than in the video header.
            return String.Format("Audio {0} size={1} ts={2}", (CodecType)abytHeader[0],
                BitConverter.ToInt32(abytHeader, 4), BitConverter.ToUInt32(abytHeader, 8));
        }
    }

    // VNPFirmwareUploadHeader : [0..3] length of what follows it (VNPFileDataHeader and the file)
    public class VNPFirmwareUploadHeader
    {
        private Int32 _length;

        public VNPFirmwareUploadHeader(Int32 length)
        {
            _length = length;
        }

        public static Int32 GetSize()
        {
            return 4;
        }

        public byte[] ToByte()
        {
            // Each call builds a new 4-byte array from the stored length.
            return BitConverter.GetBytes(_length);
        }
    }

    // VNPFileDataHeader : [0..3] length of the file that follows
    public class VNPFileDataHeader
    {
        private Int32 _length;

        public VNPFileDataHeader(Int32 length)
        {
            _length = length;
        }

        public static Int32 GetSize()
        {
            return 4;
        }

        public byte[] ToByte()
        {
            return BitConverter.GetBytes(_length);
        }
    }
}
