/*
 * Types for demuxed tracks and their samples. TrackInfo ties a track number to a category, a codec
 * type and video or audio settings. MediaPackage carries one sample's bytes with start and end
 * times.
 */
namespace EvtaFen.IO.Containers
{
    /// <summary>
    /// One sample of a track: Buffer holds DataLength bytes; times in seconds.
    /// </summary>
    public class MediaPackage
    {
        public byte[] Buffer;
        public int DataLength;
        public double startTime;
        public double endTime;
    }

    public class TrackInfo
    {
        public uint TrackNumber;
        public TrackCategories TrackCategory;
        public TrackTypes TrackType;
        public VideoTrack Video;
        public AudioTrack Audio;
    }

    public class AudioTrack
    {
        /// <summary>
        /// Plain ints that stay zero until a parser sets them.
        /// </summary>
        public int Bitrate, Channels, SampleFrequency, BitsPerSample;
        public double Duration;
        public byte[] DecoderData;
    }

    public enum TrackCategories
    {
        CATEGORY_UNKNOWN,
        VIDEO,
        AUDIO
    }

    public enum TrackTypes
    {
        H264,
        MP3,
        AAC,
        H263,
        AMR,
        AMRWB,
        AMRWBE,
        MPEG4V
    }

    public enum TrackStatus
    {
        TRACK_OK,
        TRACK_STREAM_END
    }
}
