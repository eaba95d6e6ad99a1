/*
 * Numeric codes for FLV tag headers and their audio, video and script-data fields, plus two small
 * classes that carry the fields read from a video or audio tag header.
 */
namespace EvtaFen.IO.Containers.FLV
{
    // Values as the FLV file format (Adobe, version 10) lays them out.

    public enum FLVTagTypes : byte { AudioData = 8, VideoData = 9, ScriptData = 18 }

    /// <summary>
    /// In an FLV video tag the frame type is the upper four bits of the first data byte, and the
    /// codec id from FLVVideoFormats is the lower four.
    /// </summary>
    public enum FLVFrameTypes : byte { KeyFrame = 1, InterFrame = 2, DisposableInterFrame = 3, GeneratedKeyFrame = 4, VideoInfoFrame = 5 }

    public enum FLVVideoFormats : byte { JPEG = 1, H263 = 2, ScreenVideo = 3, VP6 = 4, VP6Alpha = 5, ScreenVideo2 = 6, AVC = 7 }

    public enum AVCPacketType : byte { SequenceHeader = 0, NALU = 1, EndOfSequence = 2 }

    /// <summary>
    /// Values 9, 12 and 13 have no member here, so casting them gives an unnamed enum value.
    /// </summary>
    public enum FLVSoundFormats : byte { LinearPCM = 0, ADPCM = 1, MP3 = 2, LinearPCMLittleEndian = 3, Nellymoser16kMono = 4, Nellymoser8kMono = 5, Nellymoser = 6, G711ALaw = 7, G711MuLaw = 8, AAC = 10, Speex = 11, MP3_8kHz = 14, DeviceSpecific = 15 }

    /// <summary>
    /// Codes 0 to 3 stand for 5.5, 11, 22 and 44 kHz.
    /// </summary>
    public enum KHzValues : byte { KHz5_5 = 0, KHz11 = 1, KHz22 = 2, KHz44 = 3 }

    public enum SoundSize : byte { Bits8 = 0, Bits16 = 1 }

    public enum ChannelMode : byte { Mono = 0, Stereo = 1 }

    public enum AACPacketType : byte { SequenceHeader = 0, Raw = 1 }

    public enum ScriptDataValuesTypes : byte
    {
        SDV_Number = 0, SDV_Boolean = 1, SDV_String = 2, SDV_Object = 3, SDV_MovieClip = 4, SDV_Null = 5,
        /// <summary>
        /// Value 9 has no member; in FLV script data it marks the end of an object.
        /// </summary>
        SDV_Undefinied = 6, SDV_Reference = 7, SDV_ECMAArray = 8, SDV_StrictArray = 10
    }

    public class AVCVideoPacket
    {
        public AVCPacketType AVCType;
        /// <summary>
        /// Signed offset in milliseconds from the tag's timestamp, as FLV gives for AVC NAL unit
        /// packets.
        /// </summary>
        public int CompositionTime;
    }

    public class FLVAudioTag
    {
        public FLVSoundFormats Format;
        public KHzValues Khz;
        public SoundSize SampleSize;
        public ChannelMode Channels;
        /// <summary>
        /// Only meaningful when Format is AAC.
        /// </summary>
        public AACPacketType AACType;
    }
}
