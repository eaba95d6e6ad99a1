// Stand-in of the Silverlight runtime (System.Windows.Media capture): the computer's microphone. The user allows the
// access; the default device offers 8 kHz and 44.1 kHz 16-bit PCM; a started CaptureSource hands its sink the PCM the
// host is given (Silverlight.HostHooks.Capture), in the format the plug-in chose.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace System.Windows.Media
{
    public enum CaptureState { Stopped, Started, Failed }

    public class AudioFormat
    {
        internal AudioFormat(int channels, int bitsPerSample, int samplesPerSecond)
        {
            Channels = channels;
            BitsPerSample = bitsPerSample;
            SamplesPerSecond = samplesPerSecond;
        }
        public int Channels { get; private set; }
        public int BitsPerSample { get; private set; }
        public int SamplesPerSecond { get; private set; }
    }

    public class AudioCaptureDevice : DependencyObject
    {
        internal AudioCaptureDevice()
        {
            SupportedFormats = new ReadOnlyCollection<AudioFormat>(new[] { new AudioFormat(1, 16, 8000), new AudioFormat(2, 16, 44100) });
            DesiredFormat = SupportedFormats[1];
        }
        /// <summary>
        /// Fixed name and, above, a fixed pair of formats in this stub; Silverlight reports the
        /// installed device's own.
        /// </summary>
        public string FriendlyName { get { return "Microphone"; } }
        public ReadOnlyCollection<AudioFormat> SupportedFormats { get; private set; }
        public AudioFormat DesiredFormat { get; set; }
    }

    public static class CaptureDeviceConfiguration
    {
        public static bool AllowedDeviceAccess { get; private set; }

        /// <summary>
        /// Grants access at once without prompting; Silverlight asks the user and requires the call
        /// to come from a user-initiated event.
        /// </summary>
        public static bool RequestDeviceAccess()
        {
            return AllowedDeviceAccess = true;
        }

        public static AudioCaptureDevice GetDefaultAudioCaptureDevice() { return new AudioCaptureDevice(); }
    }

    public class CaptureSource : DependencyObject
    {
        internal static readonly List<CaptureSource> Started = new List<CaptureSource>();
        internal readonly List<AudioSink> Sinks = new List<AudioSink>();
        long _time;

        public AudioCaptureDevice AudioCaptureDevice { get; set; }
        public CaptureState State { get; private set; }

        public void Start()
        {
            if (AudioCaptureDevice == null) throw new InvalidOperationException("no capture device");
            State = CaptureState.Started;
            lock (Started) Started.Add(this);
            foreach (AudioSink sink in Sinks.ToArray())
            {
                sink.Started();
                sink.FormatChanged(AudioCaptureDevice.DesiredFormat);
            }
        }

        public void Stop()
        {
            if (State != CaptureState.Started) return;
            State = CaptureState.Stopped;
            lock (Started) Started.Remove(this);
            foreach (AudioSink sink in Sinks.ToArray()) sink.Stopped();
        }

        // PCM of the device's chosen format, as the microphone delivered it
        internal void Deliver(byte[] pcm)
        {
            AudioFormat f = AudioCaptureDevice.DesiredFormat;
            long duration = pcm.Length * 10000000L / (f.SamplesPerSecond * f.Channels * f.BitsPerSample / 8);
            foreach (AudioSink sink in Sinks.ToArray()) sink.Samples(_time, duration, pcm);
            _time += duration;
        }
    }

    public abstract class AudioSink
    {
        CaptureSource _captureSource;

        public CaptureSource CaptureSource
        {
            get { return _captureSource; }
            set
            {
                if (_captureSource != null) _captureSource.Sinks.Remove(this);
                _captureSource = value;
                if (value != null) value.Sinks.Add(this);
            }
        }

        protected abstract void OnCaptureStarted();
        protected abstract void OnCaptureStopped();
        protected abstract void OnFormatChange(AudioFormat audioFormat);
        protected abstract void OnSamples(long sampleTimeInHundredNanoseconds, long sampleDurationInHundredNanoseconds, byte[] sampleData);

        internal void Started() { OnCaptureStarted(); }
        internal void Stopped() { OnCaptureStopped(); }
        internal void FormatChanged(AudioFormat f) { OnFormatChange(f); }
        internal void Samples(long time, long duration, byte[] data) { OnSamples(time, duration, data); }
    }
}
