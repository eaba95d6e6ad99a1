using System;
using System.Windows.Media;
using EvtaFen.Exceptions;
using EvtaFen.Interfaces;
using System.Collections.Generic;
using EvtaFen.Threading;
using EvtaFen.Diagnostics;

namespace EvtaFen.Audio.AudioStreamSources
{
    /// <summary>
    /// This class will feed all uncompressed audiosamples into the mediaelement
    /// </summary>
    public partial class PCMMediaStreamSource : MediaStreamSource,Reportable
    {
        #region Fields (7) 

        private readonly List<MediaStreamDescription> _MediaStreamDescriptions = null;
        private readonly Dictionary<MediaSourceAttributesKeys, string> _AttributesKeys = null;
        /// <summary>
        /// Counts sample requests not yet answered. GetSampleAsync adds one and the feeding thread
        /// takes one per reported sample.
        /// </summary>
        private readonly Semaphore MediaSemaphore = new Semaphore(0);
        private System.Threading.Thread MediaStreamSourceThread;
        private int BufferLength;
        private SafeQueue<MediaStreamSample> AudioSampleQueue = new SafeQueue<MediaStreamSample>();
        private bool isOpen = true;

        #endregion Fields 

        #region Constructors (1) 

        /// <summary>
        /// Instantiates the MediaStreamSource
        /// </summary>
        /// <param name="SourceAttributes"></param>
        /// <param name="Descriptions"></param>
        /// <param name="AudioBufferLen"></param>
        public PCMMediaStreamSource(Dictionary<MediaSourceAttributesKeys, string> SourceAttributes, List<MediaStreamDescription> Descriptions, int AudioBufferLen)
            : base()
        {
            _AttributesKeys = SourceAttributes;
            _MediaStreamDescriptions = Descriptions;
            BufferLength = AudioBufferLen;
        }

        #endregion Constructors 

        #region Methods (9) 

        // Private Methods (1) 

        private void MediaStreamSourceThreadStart()
        {

            // The 200 ms wait lets the loop recheck isOpen while idle. Once a request is taken,
            // the queue is polled in 500 ms slices until a sample arrives or the source closes, so
            // each request gets exactly one sample.
            while (isOpen)
            {
                if (MediaSemaphore.WaitOne(200)){
                    MediaStreamSample sample = null;
                    while (isOpen && sample == null)
                    {
                        sample = AudioSampleQueue.Dequeue(500);
                    }
                    // A request still pending at close is dropped without a report.
                    if (sample != null)
                    {
                        ReportGetSampleCompleted(sample);
                    }
                }

            }
            
        }

        // Protected Methods (6) 

        /// <summary>
        /// Stops the sample feeding thread
        /// </summary>
        protected override void CloseMedia()
        {
            // The flag is cleared before the release, so the woken thread sees it and leaves
            // within one wait slice.
            isOpen=false;
            MediaSemaphore.Release();
        }
        /// <summary>
        /// Diagnostics are not supported in our implementation
        /// </summary>
        /// <param name="diagnosticKind"></param>
        protected override void GetDiagnosticAsync(MediaStreamSourceDiagnosticKind diagnosticKind)
        {
            ReportGetDiagnosticCompleted(diagnosticKind, 0);
        }
        /// <summary>
        /// This function will make the MediaStreamSource using the ReportsGetSampleCompleted and return an sample and report the last time of the audio
        /// </summary>
        /// <param name="mediaStreamType"></param>
        protected override void GetSampleAsync(MediaStreamType mediaStreamType)
        {
            // Only signals the feeding thread, so this call returns at once even when no sample is
            // queued yet.
            MediaSemaphore.Release();
        }
        /// <summary>
        /// Start the MediaStreamSource.
        /// </summary>
        protected override void OpenMediaAsync()
        {
            // The thread is started before open completes, so requests made right after
            // ReportOpenMediaCompleted are served. Each call starts a new thread.
            this.MediaStreamSourceThread = new System.Threading.Thread(() => MediaStreamSourceThreadStart()) { Name = "MediaStreamSourceThread" };
            this.MediaStreamSourceThread.Start();
            this.AudioBufferLength = BufferLength;
            ReportOpenMediaCompleted(_AttributesKeys, _MediaStreamDescriptions);
        }
        /// <summary>
        /// Seeking closes, flushes and sets the time of the next sample. After seeking is done (or when it fails), a ReportSeekCompleted() must be called.
        /// </summary>
        /// <param name="seekToTime"></param>
        protected override void SeekAsync(long seekToTime)
        {
            // Reports the requested time at once. Queued samples stay unless ClearQueue is called.
            ReportSeekCompleted(seekToTime);
        }
        /// <summary>
        /// Not supported by our decoder
        /// </summary>
        /// <param name="mediaStreamDescription"></param>
        protected override void SwitchMediaStreamAsync(MediaStreamDescription mediaStreamDescription)
        {
            throw new NotSupportedException();
        }
        // Public Methods (2) 
        /// <summary>
        /// Handling sample from decoder
        /// </summary>
        /// <param name="sender">the audio decoder</param>
        /// <param name="sample">the sample to feed into media stream</param>
        public void ReportSample(object sender, MediaStreamSample sample)
        {
            AudioSampleQueue.Enqueue(sample);
        }
        /// <summary>
        /// Clear Queued audiosamples
        /// </summary>
        public void ClearQueue()
        {
            // Drops samples not yet reported. Pending requests stay open until new samples are
            // queued.
            AudioSampleQueue.Clear();
        }

        #endregion Methods 
    }
}
