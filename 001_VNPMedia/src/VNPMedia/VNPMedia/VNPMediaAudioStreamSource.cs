/*
 * Plays live G.711 audio through Silverlight's MediaStreamSource by decoding each frame to PCM.
 * OnAudio stamps each incoming header and frame and pushes it into the shared StreamAudioBuffer
 * singleton. When the media pipeline asks for a sample, GetSampleAsync calls PrepareG711Audio,
 * which pulls a frame, decodes it with SpeechDecoder into a reused MemoryStream, and reports it
 * with a time relative to the first decoded frame. OpenMediaAsync must run first: it builds the
 * stream description and the decoder, and then sets _isRunning. Until then OnAudio drops frames,
 * and clearing _isRunning stops both the producer and the waiting consumer.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using SELRELIA.DRAMEREL.VNPStreamer;
using EvtaFen.Audio.Config;
using EvtaFen.Audio;
using System.IO;
using System.Threading;


namespace SELRELIA.DRAMEREL.VNPMedia
{
    public class VNPMediaAudioStreamSource : MediaStreamSource
    { 
        private List<MediaStreamDescription> _mediaStreamDescriptions = null;
        private Dictionary<MediaSourceAttributesKeys, string> _mediaSourceAttributes = null;
        /// <summary>
        /// Empty attribute set shared by every sample reported, including the empty end-of-stream
        /// sample.
        /// </summary>
        private Dictionary<MediaSampleAttributeKeys, string> _emptySampleDict = new Dictionary<MediaSampleAttributeKeys, string>();


        private CodecType _audioCodecType;

        private MediaStreamDescription _audioStreamDescription = null;
        private SpeechDecoder _speechDecoder;
        private MemoryStream _audioStream;
        /// <summary>
        /// Tick count of the first decoded frame, where zero means no frame has been timed yet.
        /// SeekAsync sets it back to zero so the clock restarts.
        /// </summary>
        private long _previousAudioTS;
        /// <summary>
        /// Becomes true only at the end of OpenMediaAsync and is cleared by CloseMedia or the
        /// finalizer.
        /// </summary>
        private bool _isRunning = false;


        public VNPMediaAudioStreamSource(CodecType audioCodecType, int audioBufferLength)
        {
            _audioCodecType = audioCodecType;
            // The buffer length is clamped to the range 15 to 1000, so 5 becomes 15, 2000 becomes
            // 1000 and 200 stays 200.
            if (audioBufferLength < 15) { 
                AudioBufferLength = 15; 
            }
            else if (audioBufferLength > 1000)
            {
                AudioBufferLength = 1000;
            }
            else { 
                AudioBufferLength = audioBufferLength; 
            }
            System.Diagnostics.Debug.WriteLine("VNPMediaAudioStreamSource AudioBufferLength = {0}", AudioBufferLength);
        }

        ~VNPMediaAudioStreamSource()
        {
            System.Diagnostics.Debug.WriteLine("VNPMediaAudioStreamSource Destructor called.");
            _isRunning = false;
        }

        public void OnAudio(byte[] mediaAudioHeader, byte[] audioFrame)
        {
            // Frames that arrive before OpenMediaAsync has built the audio description, or after
            // closing, are discarded rather than queued.
            if (_audioStreamDescription == null || !_isRunning )
            {
                return;
            }
            FrameInfo audioInfo = new FrameInfo();
            audioInfo.AVHeader = mediaAudioHeader;
            audioInfo.Frame = audioFrame;
            // Arrival time only; PrepareG711Audio overwrites it with the decode time before
            // computing the sample timestamp.
            audioInfo.FrameTime = DateTime.Now.Ticks;
            // Queued in the singleton buffer that GetNextAudioFrame drains.
            StreamAudioBuffer.Instance.PutFrame(audioInfo);
        }

        public void Close()
        {
            System.Diagnostics.Debug.WriteLine("VNPMediaAudioStreamSource : Close() calles by MainPage");
            CloseMedia();
        }

        #region implemented abtract members of MediaStreamSource

        protected override void OpenMediaAsync()
        {
            System.Diagnostics.Debug.WriteLine("VNPMediaAudioStreamSource : OpenMediaAsync called");
            _mediaStreamDescriptions = new List<MediaStreamDescription>();
            _mediaSourceAttributes = new Dictionary<MediaSourceAttributesKeys, string>();

            // Only the two G.711 variants produce a stream description. For any other codec the
            // list stays empty and ReportOpenMediaCompleted is never called.
            if (_audioCodecType == CodecType.G711_MULAW || _audioCodecType == CodecType.G711_APLAW)
            {
                _audioStreamDescription = null;

                Dictionary<MediaStreamAttributeKeys, string> audioStreamAttributes = new Dictionary<MediaStreamAttributeKeys, string>();
                WaveFormatExtensible audioWave = new WaveFormatExtensible();
                // The advertised format describes the decoder's 16-bit mono PCM output at 8000
                // samples per second, not the raw G.711 bytes; BlockAlign works out to 1 * 16 / 8
                // = 2.
                audioWave.BitsPerSample = 16;
                audioWave.Channels = 1;
                audioWave.FormatTag =WaveFormatExtensible.WAVE_FORMAT_PCM;
                audioWave.SamplesPerSec = 8000;
                audioWave.Size = 0;
                audioWave.AverageBytesPerSecond = 8000;
                audioWave.BlockAlign = (short)(audioWave.Channels * audioWave.BitsPerSample / 8);
                // CodecPrivateData takes a string, so the wave header is passed as its hex text
                // form.
                audioStreamAttributes[MediaStreamAttributeKeys.CodecPrivateData] = audioWave.ToHexString();

                _audioStreamDescription = new MediaStreamDescription(MediaStreamType.Audio, audioStreamAttributes);
                _mediaStreamDescriptions.Add(_audioStreamDescription); 
                _speechDecoder = new SpeechDecoder();
                if (_audioCodecType == CodecType.G711_APLAW)
                {
                    _speechDecoder.Codec = SpeechCodec.Law_A;
                }
                else
                {
                    _speechDecoder.Codec = SpeechCodec.Law_Mu;
                }
                _speechDecoder.SampleFrequency = 8;
                _speechDecoder.Init();
                // One buffer is reused for every decoded frame; the 800-byte capacity grows if a
                // frame needs more.
                _audioStream = new MemoryStream(800);
            }


            // A zero duration and CanSeek of "0" present the stream as live and non-seekable.
            _mediaSourceAttributes[MediaSourceAttributesKeys.Duration] = TimeSpan.FromSeconds(0).Ticks.ToString(System.Globalization.CultureInfo.InvariantCulture);
            _mediaSourceAttributes[MediaSourceAttributesKeys.CanSeek] = "0";

            // Report back the completion of source initialization
            if (_mediaStreamDescriptions.Count != 0)
            {
                ReportOpenMediaCompleted(_mediaSourceAttributes, _mediaStreamDescriptions);
            }
            ReportGetSampleProgress(0);
            // Set last so that OnAudio only starts queuing once the decoder and _audioStream
            // exist.
            _isRunning = true;
        }

        protected override void CloseMedia()
        {
            System.Diagnostics.Debug.WriteLine("VNPMediaAudioStreamSource : CloseMedia called");
            _isRunning = false;
        }

        protected override void GetDiagnosticAsync(MediaStreamSourceDiagnosticKind diagnosticKind)
        {
            System.Diagnostics.Debug.WriteLine("VNPMediaAudioStreamSource : GetDiagnosticAsync called");
        }

        /// <summary>
        /// Requests a media sample (a decoded G.711 frame as PCM) corresponding to a stream
        /// </summary>
        protected override void GetSampleAsync(MediaStreamType mediaStreamType)
        {
            // Despite the name, true means a sample was already reported. A non-audio request
            // keeps it true and gets no reply unless the source has stopped.
            bool errorFlag = true;
            if (mediaStreamType == MediaStreamType.Audio)
            {
                errorFlag = PrepareG711Audio();
            }

            // Reporting a sample with a null stream tells the pipeline the stream has ended; this
            // happens when stopped, when no frame arrived, or when decoding gave nothing.
            if (!_isRunning || !errorFlag)
            {
                System.Diagnostics.Debug.WriteLine("VNPMediaAudioStreamSource : Terminating GetSampleAsync for {0}", mediaStreamType);
                MediaStreamSample emptySample = new MediaStreamSample(_audioStreamDescription, null, 0, 0, 0, _emptySampleDict);
                ReportGetSampleCompleted(emptySample);
            }
        }

        protected override void SeekAsync(long seekToTime)
        {
            System.Diagnostics.Debug.WriteLine("VNPMediaAudioStreamSource : SeekAsync {0}", seekToTime);
            // Resetting the first-frame time makes the next reported sample start again at
            // timestamp 0.
            _previousAudioTS = 0;

            // Technically, we should wait until the sources have been repositioned to this value
            // As an alternative, you can queue the seek command to a seek queue and report completion
            // from the thread that performs the repositioning
            ReportSeekCompleted(seekToTime);
        }

        protected override void SwitchMediaStreamAsync(MediaStreamDescription mediaStreamDescription)
        {
            System.Diagnostics.Debug.WriteLine("VNPMediaAudioStreamSource : SwitchMediaStreamAsync");
        }

        #endregion

        #region Audio processing

        // G.711 u-Law, A-Law Implementation
        private bool PrepareG711Audio()
        {
            FrameInfo audioInfo = GetNextAudioFrame();
            if (audioInfo == null)
            {
                System.Diagnostics.Debug.WriteLine("************ Audio Frame is NULL!");
                return false;
            }
            // The decoder's A-law or mu-law mode was fixed in OpenMediaAsync.
            byte[] PCMArray = _speechDecoder.Decode(audioInfo.Frame);
            if (PCMArray == null || PCMArray.Length == 0)
            {
                System.Diagnostics.Debug.WriteLine("************ G.711 MuLaw Decoding Failed!");
                return false;
            }

            audioInfo.FrameTime = DateTime.Now.Ticks;
            // The stream is rewound and overwritten, and the sample is given offset 0 and length
            // PCMArray.Length. Any leftover bytes from a longer earlier frame lie beyond that
            // count and are not read.
            _audioStream.Position = 0;
            _audioStream.Write(PCMArray, 0, PCMArray.Length);

            long audioPT = GetAudioPT(audioInfo);
            MediaStreamSample mediaStreamSample = new MediaStreamSample(_audioStreamDescription, _audioStream, 0, PCMArray.Length, audioPT, 0, _emptySampleDict);
            ReportGetSampleCompleted(mediaStreamSample);

            return true;
        }

        /// <summary>
        /// The first call stores the frame's ticks and returns 0, and later calls return the
        /// elapsed ticks. For example, a first frame at 1,000,000 and a next at 1,200,000 give
        /// 200,000 ticks, which is 20 ms.
        /// </summary>
        private long GetAudioPT(FrameInfo fInfo)
        {
            // The very first Frame whould have the timestamp of 0.
            long audioPT = 0;
            if (_previousAudioTS == 0)
            {
                _previousAudioTS = fInfo.FrameTime;
            }
            else
            {
                audioPT = fInfo.FrameTime - _previousAudioTS;
            }
            return audioPT;
        }

        /// <summary>
        /// Get the next Audio Frame
        /// </summary>
        private FrameInfo GetNextAudioFrame()
        {
            FrameInfo audioInfo = null;
            // Polls the shared buffer every 5 ms, blocking the calling thread until a frame is
            // available or _isRunning is cleared; after a stop it returns null.
            while (_isRunning)
            {
                if (StreamAudioBuffer.Instance.GetCount() > 0)
                {
                    audioInfo = StreamAudioBuffer.Instance.GetFrame();
                    return audioInfo;
                }
                else
                {
                    Thread.Sleep(5);
                }
            }
            return null;
        }



        #endregion
    }
}
