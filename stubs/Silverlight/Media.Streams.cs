// Stand-in of the Silverlight runtime (System.Windows.Media): what a MediaStreamSource tells its MediaElement — the
// streams it has and the samples of each — and the attribute keys the sources name.
using System.Collections.Generic;
using System.IO;

namespace System.Windows.Media
{
    public enum MediaStreamType { Audio, Video }

    public enum MediaStreamAttributeKeys { CodecPrivateData, VideoFourCC, Width, Height }

    public enum MediaSourceAttributesKeys { CanSeek, Duration }

    public enum MediaSampleAttributeKeys { }

    public enum MediaStreamSourceDiagnosticKind { }

    public class MediaStreamDescription
    {
        /// <summary>
        /// The attribute dictionary is dropped here, while Silverlight's description keeps it in
        /// MediaAttributes.
        /// </summary>
        public MediaStreamDescription(MediaStreamType type, IDictionary<MediaStreamAttributeKeys, string> mediaStreamAttributes)
        {
            Type = type;
        }

        public MediaStreamType Type { get; private set; }
    }

    // Stream null: the stream has ended.
    public class MediaStreamSample
    {
        public MediaStreamSample(MediaStreamDescription mediaStreamDescription, Stream stream, long offset, long count, long timestamp,
            IDictionary<MediaSampleAttributeKeys, string> attributes)
            : this(mediaStreamDescription, stream, offset, count, timestamp, 0, attributes)
        {
        }

        /// <summary>
        /// Duration and the attributes are dropped in this stub, unlike Silverlight's sample, which
        /// keeps them.
        /// </summary>
        public MediaStreamSample(MediaStreamDescription mediaStreamDescription, Stream stream, long offset, long count, long timestamp,
            long duration, IDictionary<MediaSampleAttributeKeys, string> attributes)
        {
            MediaStreamDescription = mediaStreamDescription;
            Stream = stream;
            Offset = offset;
            Count = count;
            Timestamp = timestamp;
        }

        public MediaStreamDescription MediaStreamDescription { get; private set; }
        public Stream Stream { get; private set; }
        public long Offset { get; private set; }
        public long Count { get; private set; }
        public long Timestamp { get; private set; }
    }
}
