using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Media;
using System.IO;
using System.Diagnostics;
using SELRELIA.DRAMEREL.VNPStreamer;
using System.Threading;
using System.ComponentModel;
using System.Windows.Threading;
using System.Windows;
using EvtaFen.Interfaces;
using EvtaFen.Video;

namespace SELRELIA.DRAMEREL.VNPMedia
{
    /// <summary>
    /// Live video source. OnVideo queues frames into StreamVideoBuffer, and MPEG4 frames are
    /// decoded on a separate thread into DecodedPictureBuffer. GetSampleAsync then hands one frame
    /// per request to the framework.
    /// </summary>
    public class VNPMediaVideoStreamSource : MediaStreamSource
    {
        public delegate void OnFrameTimeDisplayedHandler(int year, int month, int day, int hour, int minute, int second);
        public delegate void OnErrorHandler();

        #region 비디오
        MediaStreamDescription _videoStreamDescription = null;
        List<MediaStreamDescription> _mediaStreamDescriptions;
        Dictionary<MediaSourceAttributesKeys, string> _mediaSourceAttributes;

        // MPEG4 video decoder
        MPEG4Decoder _mpeg4Decoder = null;

        int _width, _height;
        bool _isRunning;

        MemoryStream _videoStream;

        long _previousVideoTS;

        public event OnFrameTimeDisplayedHandler OnFrameTimeDisplayed = null;
        public event OnErrorHandler OnError = null;
        CodecType _videoCodecType;
        Thread _videoDecoderThread;

        private Dictionary<MediaSampleAttributeKeys, string> _emptySampleDict = new Dictionary<MediaSampleAttributeKeys, string>();

        private bool _dropMode = false;
        private bool _skipCurrentGOP = false;
        private int _pFrameCount = 0;
        /// <summary>
        /// Maximum number of times the last H264 sample is repeated when _prevFrameCtrl is false.
        /// </summary>
        private int _prevCount = 2;

        MediaStreamSample _previousVideoSample = null;

        #endregion


        public VNPMediaVideoStreamSource(int width, int height, CodecType videoCodecType, int videoBufferLength)
        {
            _width = width;
            _height = height;
            _videoCodecType = videoCodecType;

            // The buffer length is clamped to 15..1000, so 5 becomes 15 and 2000 becomes 1000.
            if (videoBufferLength < 15)
                base.AudioBufferLength = 15;
            else if (videoBufferLength > 1000)
                base.AudioBufferLength = 1000;
            else
                base.AudioBufferLength = videoBufferLength;
        }

        private int _availableGOPSize = 0;
        private int _gopsize = 0;
        /// <summary>
        /// h264timegap is added to every H264 timestamp after the first. prevFrameCtrl limits H264
        /// repeats to one per new frame.
        /// </summary>
        public VNPMediaVideoStreamSource(int width, int height, CodecType videoCodecType, int videoBufferLength, int h264timegap, bool prevFrameCtrl)
        {
            _width = width;
            _height = height;
            _videoCodecType = videoCodecType;
            _h264timeGap = h264timegap;
            _timeGap = h264timegap;

            if (videoBufferLength < 15)
                base.AudioBufferLength = 15;
            else if (videoBufferLength > 1000)
                base.AudioBufferLength = 1000;
            else
                base.AudioBufferLength = videoBufferLength;

            _prevFrameCtrl = prevFrameCtrl;
        }

        /// <summary>
        /// Clearing the flag lets any polling loops still running exit.
        /// </summary>
        ~VNPMediaVideoStreamSource()
        {
            Debug.WriteLine("VNPMediaVideoStreamSource Destructor called.");
            _isRunning = false;
        }

        /// <summary>
        /// Sets the repeat limit used by the H264 path when _prevFrameCtrl is false.
        /// </summary>
        public void SetPrevCount(int value)
        {
            _prevCount = value;
        }

        private int _timeGap = 0;
        private int _h264timeGap = 0;
        private long _testcount = 0;

        int tempcnt = 0;
        public void OnVideo(byte[] mediaVideoHeader, byte[] videoFrame)
        {
            if (_videoStreamDescription == null)
                return;

            if (!_isRunning)
                return;

            if (MediaVideoHeader.GetCodecType(mediaVideoHeader) != _videoCodecType)
            {
                // The first four mismatched frames are ignored silently, and OnError is raised
                // from the fifth on. tempcnt is never reset, so mismatches add up over the
                // object's lifetime.
                ++tempcnt;

                Debug.WriteLine("tempcnt : " + tempcnt);
                if (tempcnt < 5)
                    return;

                Debug.WriteLine("CODEC error! {0} received......{1} needed!", MediaVideoHeader.GetCodecType(mediaVideoHeader), _videoCodecType);

                if (OnError != null)
                    OnError();

                return;
            }

            if (_videoCodecType == CodecType.MPEG4 && _mpeg4Decoder == null)
            { 
                _mpeg4Decoder = new MPEG4Decoder();
                _mpeg4Decoder.Width = _width;
                _mpeg4Decoder.Height = _height;
                _mpeg4Decoder.OutputFormat = OutputProviderFormat.YV12;

                // The first matching frame initializes the decoder. On failure the decoder stays
                // null, so the next frame tries again.
                if (!_mpeg4Decoder.Init(videoFrame))
                {
                    Debug.WriteLine("VNPMediaVideoStreamSource : MPEG4Decoder is failed to initialize");
                    _mpeg4Decoder = null;

                    return;
                }

                // The GOP size is only the lowest 8 bits of the 32-bit value at header offset 8,
                // so it ranges from 0 to 255.
                _gopsize = BitConverter.ToInt32(mediaVideoHeader, 8) & 0xFF;
                _availableGOPSize = _gopsize;

                Debug.WriteLine("VNPMediaVideoStreamSource : MPEG4Decoder is initialized successfully. MPEG4 GOP SIZE={0}", _availableGOPSize);
            }

            if (_videoCodecType == CodecType.MPEG4)
            {
                // Once more frames are queued than the current allowance, this frame is dropped,
                // skipping runs until the next I-VOP, and the allowance shrinks to half plus one.
                // For example, 30 becomes 16, then 9, 5, 3, then stays at 2, so it never reaches
                // 0.
                if (StreamVideoBuffer.Instance.GetCount() > _availableGOPSize)
                {
                    _skipCurrentGOP = true;
                    _dropMode = true;
                    _availableGOPSize /= 2;
                    ++_availableGOPSize;
                    
                    return;
                }
                else
                {
                    // P frames depend on earlier frames, so after a drop nothing is queued until
                    // an I-VOP gives the decoder a fresh starting point.
                    if (_skipCurrentGOP)
                    {
                        if (MediaVideoHeader.GetFrameType(mediaVideoHeader) != FrameType.MPEG_IVOP)
                            return;
                        else
                            _skipCurrentGOP = false;
                    }

                    // This flag is always raised together with _skipCurrentGOP, so the I-VOP that
                    // ends skipping also ends drop mode here and restores the full GOP size.
                    if (_dropMode)
                    {
                        if (MediaVideoHeader.GetFrameType(mediaVideoHeader) != FrameType.MPEG_IVOP)
                        {
                            if (++_pFrameCount > _availableGOPSize)
                                return;
                        }
                        else
                        {
                            Debug.WriteLine("dropmode false...");

                            _dropMode = false;

                            _pFrameCount = 0;
                            _availableGOPSize = _gopsize;
                        }
                    }
                }
            }
            
            FrameInfo fInfo = new FrameInfo();
            fInfo.AVHeader = mediaVideoHeader;
            fInfo.Frame = videoFrame;
            // Arrival time drives presentation timing through GetVideoPT, not the time in the
            // header. The MPEG4 path replaces it with the decode time.
            fInfo.FrameTime = DateTime.Now.Ticks;

            StreamVideoBuffer.Instance.PutFrame(fInfo);
        }

        public void Close()
        {
            Debug.WriteLine("VNPMediaVideoStreamSource : Close() calles by MainPage");
            // The decoder is released before CloseMedia joins the decoder thread.
            _mpeg4Decoder = null;

            CloseMedia();
        }

        void videoMPEG4DecoderProc(object obj)
        {
            Debug.WriteLine("VNPMediaVideoStreamSource : MPEG4VideoDecoderThread started.");

            while (_isRunning)
            {
                FrameInfo fInfo = GetNextVideoFrame();
                if (fInfo == null)
                {
                    Thread.Sleep(10);
                    continue;
                }

                try
                {
                    // The compressed bytes are replaced by the decoded YV12 picture. A null result
                    // means no picture came out of this frame.
                    fInfo.Frame = _mpeg4Decoder.Decode(fInfo.Frame, fInfo.Frame.Length);
                }
                catch
                {
                    Debug.WriteLine("Decoding MPEG error => {0}", MediaVideoHeader.ToString(fInfo.AVHeader));
                    continue;
                }

                if (fInfo.Frame == null)
                {
                    Debug.WriteLine("VNPMediaVideoStreamSource : MPEG4 decoding failed.");
                    continue;
                }

                // Timing for MPEG4 follows the moment decoding finished, so the decode time is not
                // counted as delay.
                fInfo.FrameTime = DateTime.Now.Ticks;
                DecodedPictureBuffer.Instance.PutFrame(fInfo);
            }

            Debug.WriteLine("VNPMediaVideoStreamSource : MPEG4VideoDecoderThread stopped.");
        }

        #region MediaStreamSource virtual function
        protected override void OpenMediaAsync()
        {
            Debug.WriteLine("VNPMediaVideoStreamSource : OpenMediaAsync called");

            _videoStreamDescription = null;
            _mediaStreamDescriptions = new List<MediaStreamDescription>();

            _mediaSourceAttributes = new Dictionary<MediaSourceAttributesKeys, string>();

            if (_videoCodecType == CodecType.H264)
            {
                // Start with 2 bytes per pixel, for example 640x480 gives 614,400. The
                // MemoryStream grows if a frame is larger.
                _videoStream = new MemoryStream(_width * _height * 4 >> 1);

                Dictionary<MediaStreamAttributeKeys, string> streamAttributes = new Dictionary<MediaStreamAttributeKeys, string>();

                streamAttributes[MediaStreamAttributeKeys.VideoFourCC] = "H264";
                streamAttributes[MediaStreamAttributeKeys.Width] = _width.ToString();
                streamAttributes[MediaStreamAttributeKeys.Height] = _height.ToString();

                _videoStreamDescription = new MediaStreamDescription(MediaStreamType.Video, streamAttributes);
                _mediaStreamDescriptions.Add(_videoStreamDescription);

                _timeGap = _h264timeGap;

            }
            else if (_videoCodecType == CodecType.MPEG4)
            {
                // YV12 takes 12 bits per pixel, for example 640x480 gives 460,800 bytes.
                _videoStream = new MemoryStream(_width * _height * 3 / 2);

                Dictionary<MediaStreamAttributeKeys, string> streamAttributes = new Dictionary<MediaStreamAttributeKeys, string>();

                streamAttributes[MediaStreamAttributeKeys.VideoFourCC] = "YV12";
                streamAttributes[MediaStreamAttributeKeys.Width] = _width.ToString();
                streamAttributes[MediaStreamAttributeKeys.Height] = _height.ToString();

                _videoStreamDescription = new MediaStreamDescription(MediaStreamType.Video, streamAttributes);
                _mediaStreamDescriptions.Add(_videoStreamDescription);

                // As a background thread it does not keep the process alive. It is started at the
                // end of OpenMediaAsync.
                _videoDecoderThread = new Thread(this.videoMPEG4DecoderProc);
                _videoDecoderThread.IsBackground = true;
                _videoDecoderThread.Name = "MPEG4 Video Decoder Proc";

                // MPEG4 timestamps get no added gap, while H264 uses the gap from the constructor.
                _timeGap = 0;
            }
            else if (_videoCodecType == CodecType.MJPEG)
            {
                Dictionary<MediaStreamAttributeKeys, string> streamAttributes = new Dictionary<MediaStreamAttributeKeys, string>();

                streamAttributes[MediaStreamAttributeKeys.VideoFourCC] = "RGBA";
                streamAttributes[MediaStreamAttributeKeys.Width] = _width.ToString();
                streamAttributes[MediaStreamAttributeKeys.Height] = _height.ToString();

                _videoStreamDescription = new MediaStreamDescription(MediaStreamType.Video, streamAttributes);
                _mediaStreamDescriptions.Add(_videoStreamDescription);
            }
            
            // A zero duration and no seeking describe a live source.
            _mediaSourceAttributes[MediaSourceAttributesKeys.Duration] = TimeSpan.FromSeconds(0).Ticks.ToString(System.Globalization.CultureInfo.InvariantCulture);
            _mediaSourceAttributes[MediaSourceAttributesKeys.CanSeek] = "0";

            // !!! important !!! If the "_mediaStreamDescriptions.Count" size is zero, GetSampleItem process won't be called by the framework.
            if (_mediaStreamDescriptions.Count > 0)
                ReportOpenMediaCompleted(_mediaSourceAttributes, _mediaStreamDescriptions);

            ReportGetSampleProgress(0.0);

            // This is set only after the open is reported, so OnVideo drops frames until now. The
            // decoder thread starts afterwards, so its loop does not exit at once.
            _isRunning = true;

            if (_videoDecoderThread != null)
                _videoDecoderThread.Start();
        }
        
        protected override void CloseMedia()
        {
            _isRunning = false;

            if (_videoDecoderThread != null)
            {
                // Join waits for the decoder loop to see _isRunning false. A decode already in
                // progress finishes first.
                _videoDecoderThread.Join();
                _videoDecoderThread = null;
            }
        }

        protected override void GetDiagnosticAsync(MediaStreamSourceDiagnosticKind diagnosticKind)
        {
            Debug.WriteLine("VNPMediaVideoStreamSource : GetDiagnosticAsync called");
        }

        protected override void GetSampleAsync(MediaStreamType mediaStreamType)
        {
            bool prepareResult = true;

            // The framework expects GetSampleAsync to return promptly. The Prepare methods block
            // until a frame arrives and then report the sample themselves from the worker.
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (s, e) =>
            {
                if (mediaStreamType == MediaStreamType.Video)
                {
                    if (_videoCodecType == CodecType.H264)
                    { 
                        prepareResult = PrepareH264Video();
                    }

                    if (_videoCodecType == CodecType.MPEG4)
                    {
                        prepareResult = PrepareMPEG4Video();
                    }
                }
            };
            bw.RunWorkerAsync();

            // You need to terminate GetSampleAsync manually by sending empty sample.
            if (!_isRunning || !prepareResult)
            {
                Debug.WriteLine("VNPMediaVideoStreamSource : Terminating GetSampleAsync for {0}", mediaStreamType);

                // A sample with a null stream and zero offset, count and time ends the sample
                // requests.
                MediaStreamSample msEmpty = new MediaStreamSample(_videoStreamDescription, null, 0, 0, 0, _emptySampleDict);

                // All we need is to report empty return.
                ReportGetSampleCompleted(msEmpty);
            }
        }

        protected override void SeekAsync(long seekToTime)
        {
            Debug.WriteLine("VNPMediaVideoStreamSource : SeekAsync {0}", seekToTime);

            // Clearing the origin makes the next frame's timestamp restart at 0.
            _previousVideoTS = 0;

            ReportSeekCompleted(seekToTime);
        }

        protected override void SwitchMediaStreamAsync(MediaStreamDescription mediaStreamDescription)
        {
            Debug.WriteLine("VNPMediaVideoStreamSource : SwitchMediaStreamAsync");
        }
        #endregion

        bool PrepareH264Video()
        {
            while (_isRunning)
            {
                if (StreamVideoBuffer.Instance.GetCount() > 0)
                {
                    _testcount = 0;
                    _previousVideoSample = null;

                    FrameInfo fInfo = StreamVideoBuffer.Instance.GetFrame();

                    // Every sample shares one stream rewound to 0, so a sample's bytes are valid
                    // only until the next frame is written. The sample's count, not the stream
                    // length, bounds what is read.
                    _videoStream.Seek(0, SeekOrigin.Begin);
                    _videoStream.Write(fInfo.Frame, 0, fInfo.Frame.Length);

                    long timeOffset = GetVideoPT(fInfo);

                    MediaStreamSample msVideo = new MediaStreamSample(
                        _videoStreamDescription,
                        _videoStream,
                        0,
                        fInfo.Frame.Length,
                        timeOffset,
                        0,
                        _emptySampleDict);

                    ReportGetSampleCompleted(msVideo);
                    _previousVideoSample = msVideo;
                    _prevFrameInfo = fInfo;

                    _prevPTS = timeOffset;

                    int year = 9999;
                    int month = 99;
                    int day = 99;
                    int hour = 99;
                    int minute = 99;
                    int second = 99;

                    MediaVideoHeader.GetFrameTime(fInfo.AVHeader, out year, out month, out day, out hour, out minute, out second);

                    if(OnFrameTimeDisplayed != null)
                        OnFrameTimeDisplayed(year, month, day, hour, minute, second);
                    
                    msVideo = null;

                    GC.Collect();

                    return true;
                }
                else
                {
                    // When no new frame is queued, the last sample is sent again. With
                    // _prevFrameCtrl it is repeated only once, because it is then cleared.
                    // Otherwise it is repeated up to _prevCount times, and _testcount resets when
                    // a real frame arrives.
                    if (_previousVideoSample != null && _testcount < _prevCount)
                    {
                        if (_prevFrameCtrl)
                        {
                            _previousVideoSample.Stream.Seek(0, SeekOrigin.Begin);

                            MediaStreamSample msVideo = new MediaStreamSample(
                            _videoStreamDescription,
                            _previousVideoSample.Stream,
                            0,
                            _previousVideoSample.Count,
                            _previousVideoSample.Timestamp,
                            0,
                            _emptySampleDict);

                            ReportGetSampleCompleted(msVideo);

                            _previousVideoSample = null;

                            msVideo = null;

                            GC.Collect();

                            return true;
                        }
                        else
                        {
                            _testcount++;
                            _previousVideoSample.Stream.Seek(0, SeekOrigin.Begin);

                            MediaStreamSample msVideo = new MediaStreamSample(
                            _videoStreamDescription,
                            _previousVideoSample.Stream,
                            0,
                            _previousVideoSample.Count,
                            _previousVideoSample.Timestamp,
                            0,
                            _emptySampleDict);

                            ReportGetSampleCompleted(msVideo);
                            _previousVideoSample = msVideo;

                            GC.Collect();

                            return true;
                        }
                    }
                    else
                    {
                        Thread.Sleep(5);
                        continue;
                    }
                }
            }

            return false;
        }


        private long _prevPTS = 0;
        private bool _prevFrameCtrl = false;
        private FrameInfo _prevFrameInfo = null;


        bool PrepareMPEG4Video()
        {
            while (_isRunning)
            {
                if(DecodedPictureBuffer.Instance.GetCount() > 0)
                {
                    FrameInfo fInfo = DecodedPictureBuffer.Instance.GetFrame();

                    _videoStream.Position = 0;
                    _videoStream.Write(fInfo.Frame, 0, fInfo.Frame.Length);

                    long timeOffset = GetVideoPT(fInfo);

                    MediaStreamSample msVideo = new MediaStreamSample(
                        _videoStreamDescription,
                        _videoStream,
                        0,
                        fInfo.Frame.Length,
                        timeOffset,
                        0,
                        _emptySampleDict);

                    ReportGetSampleCompleted(msVideo);
                    _previousVideoSample = msVideo;

                    int year = 9999;
                    int month = 99;
                    int day = 99;
                    int hour = 99;
                    int minute = 99;
                    int second = 99;

                    MediaVideoHeader.GetFrameTime(fInfo.AVHeader, out year, out month, out day, out hour, out minute, out second);

                    if (OnFrameTimeDisplayed != null)
                        OnFrameTimeDisplayed(year, month, day, hour, minute, second);

                    return true;
                }
                else
                {
                    // Unlike the H264 path, the last decoded picture is repeated with no limit
                    // while the decoded buffer is empty. The shared stream still holds that
                    // picture.
                    if (_previousVideoSample != null)
                    {
                        _previousVideoSample.Stream.Position = 0;
                        ReportGetSampleCompleted(_previousVideoSample);

                        return true;
                    }
                    else
                    {
                        Thread.Sleep(10);
                        continue;
                    }
                }
            }

            return false;
        }

        #region Timestamp calculation
        long GetVideoPT(FrameInfo fInfo)
        {
            long offsetTS = 0;

            // The first frame after start or a seek becomes the origin and gets timestamp 0. Ticks
            // from DateTime.Now are never 0, so 0 can mark "no origin yet".
            if (_previousVideoTS == 0)
            {
                _previousVideoTS = fInfo.FrameTime;
            }
            else
            {
                // Timestamps are in 100-ns ticks measured from the first frame, plus the fixed
                // gap. For example, a frame 0.5 s after the first with a gap of 1000 gives
                // 5,000,000 + 1000 = 5,001,000.
                offsetTS = fInfo.FrameTime - _previousVideoTS + _timeGap;
            }

            return offsetTS;
        }

        TimeSpan GetVideoPT2(byte[] mediaVideoHeader)
        {
            uint unixTS = MediaVideoHeader.GetTimeStamp(mediaVideoHeader);

            double offsetTS = 0;

            if (_previousVideoTS == 0)
            {
                _previousVideoTS = unixTS;
            }
            else
            {
                offsetTS = unixTS - _previousVideoTS;
            }

            return TimeSpan.FromMilliseconds(offsetTS);
        }
        #endregion

        public FrameInfo GetNextVideoFrame()
        {
            FrameInfo fInfo = null;

            // Polls every 5 ms and returns null only once the source has stopped.
            while (_isRunning)
            {
                if (StreamVideoBuffer.Instance.GetCount() > 0)
                {
                    fInfo = StreamVideoBuffer.Instance.GetFrame();

                    return fInfo;
                }
                else
                {
                    Thread.Sleep(5);
                    continue;
                }
            }

            return null;
        }
    }
}
