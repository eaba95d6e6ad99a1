// Stand-in of the Silverlight runtime (System.Windows.Controls.MediaElement): plays a MediaStreamSource the way the
// plug-in's media pipeline did. SetSource closes the source it replaces (CloseMedia) and opens the new one
// (OpenMediaAsync) before it returns, as the plug-in's code counts on; once it is open and Play was called, a thread
// per stream it reported asks for a sample (GetSampleAsync) and asks again when that sample has been reported (a video
// sample after one frame of the display at least), until Stop or the end of the stream (a sample without a stream). It
// counts the samples of each stream type and keeps the bytes of the last one; it draws, decodes and plays nothing.
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public class MediaElement : FrameworkElement
    {
        readonly object _lock = new object();
        MediaStreamSource _source;
        List<MediaStreamType> _streams;
        bool _open, _playing;
        object _run;                // the pulling threads of one Play; Stop ends them
        readonly Dictionary<MediaStreamType, int> _reported = new Dictionary<MediaStreamType, int>();
        readonly Dictionary<MediaStreamType, int> _samples = new Dictionary<MediaStreamType, int>();
        readonly Dictionary<MediaStreamType, byte[]> _lastSample = new Dictionary<MediaStreamType, byte[]>();
        readonly HashSet<MediaStreamType> _ended = new HashSet<MediaStreamType>();

        public void SetSource(MediaStreamSource source)
        {
            MediaStreamSource old;
            lock (_lock)
            {
                old = _source;
                _run = null;
                _source = source;
                _streams = null;
                _open = false;
                _reported.Clear();
                _samples.Clear();
                _lastSample.Clear();
                _ended.Clear();
                Monitor.PulseAll(_lock);
            }
            source.Element = this;
            if (old != null && old != source) old.CloseMedia();
            source.OpenMediaAsync();
            lock (_lock)
            {
                if (_source != source) return;
                _open = true;
                Pull();
            }
        }

        public void Play()
        {
            lock (_lock)
            {
                _playing = true;
                Pull();
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                _playing = false;
                _run = null;
                Monitor.PulseAll(_lock);
            }
        }

        // a live source has no position to keep: pausing stops asking for samples, Play asks again
        public void Pause() { Stop(); }

        // how loud the audio would play (0 .. 1), and how much the pipeline would buffer before it plays
        public double Volume { get; set; } = 0.5;
        public TimeSpan BufferingTime { get; set; } = TimeSpan.FromSeconds(5);

        // The samples of a stream type reported since SetSource, and the bytes of the last.
        public int SampleCount(MediaStreamType type)
        {
            lock (_lock) return _samples.TryGetValue(type, out int n) ? n : 0;
        }

        public byte[] LastSample(MediaStreamType type)
        {
            lock (_lock) return _lastSample.TryGetValue(type, out byte[] data) ? data : null;
        }

        internal void OpenCompleted(MediaStreamSource source, IEnumerable<MediaStreamDescription> streams)
        {
            lock (_lock)
            {
                if (_source == source) _streams = streams.Select(d => d.Type).ToList();
            }
        }

        internal void SampleCompleted(MediaStreamSource source, MediaStreamSample sample)
        {
            MediaStreamType type = sample.MediaStreamDescription.Type;
            byte[] data = null;
            if (sample.Stream != null)
            {
                data = new byte[sample.Count];
                sample.Stream.Position = sample.Offset;
                sample.Stream.ReadExactly(data, 0, data.Length);
            }
            lock (_lock)
            {
                if (_source != source) return;
                _reported[type] = Count(_reported, type) + 1;
                if (data == null)
                    _ended.Add(type);
                else
                {
                    _samples[type] = Count(_samples, type) + 1;
                    _lastSample[type] = data;
                }
                Monitor.PulseAll(_lock);
            }
        }

        static int Count(Dictionary<MediaStreamType, int> counts, MediaStreamType type)
        {
            return counts.TryGetValue(type, out int n) ? n : 0;
        }

        // Under _lock: once the source is open and Play was called, a pulling thread per stream.
        void Pull()
        {
            if (!_open || !_playing || _run != null || _streams == null) return;
            object run = _run = new object();
            MediaStreamSource source = _source;
            foreach (MediaStreamType type in _streams)
                new Thread(() => Pull(source, type, run)) { IsBackground = true, Name = "MediaElement " + type }.Start();
        }

        void Pull(MediaStreamSource source, MediaStreamType type, object run)
        {
            while (true)
            {
                int reported;
                lock (_lock)
                {
                    if (_run != run || _ended.Contains(type)) return;
                    reported = Count(_reported, type);
                }
                DateTime asked = DateTime.UtcNow;
                source.GetSampleAsync(type);
                lock (_lock)
                {
                    while (_run == run && Count(_reported, type) == reported)
                        Monitor.Wait(_lock);
                }
                // a video sample is shown for one frame of the display at least (60 a second)
                int rest = type == MediaStreamType.Video ? 1000 / 60 - (int)(DateTime.UtcNow - asked).TotalMilliseconds : 0;
                if (rest > 0)
                    Thread.Sleep(rest);
            }
        }
    }
}
