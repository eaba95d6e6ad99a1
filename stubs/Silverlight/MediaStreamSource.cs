// Stand-in of the Silverlight runtime (System.Windows.Media.MediaStreamSource): the base of a plug-in's own media
// pipeline. The MediaElement it is set on calls its overrides (open, then a sample of a stream at a time) and hears
// what it reports; see MediaElement.cs.
using System.Collections.Generic;
using System.Windows.Controls;

namespace System.Windows.Media
{
    public abstract class MediaStreamSource
    {
        internal MediaElement Element;

        // how much audio, in ms, the pipeline holds before it plays
        protected int AudioBufferLength { get; set; }

        protected internal abstract void OpenMediaAsync();
        protected internal abstract void CloseMedia();
        protected internal abstract void GetDiagnosticAsync(MediaStreamSourceDiagnosticKind diagnosticKind);
        protected internal abstract void GetSampleAsync(MediaStreamType mediaStreamType);
        protected internal abstract void SeekAsync(long seekToTime);
        protected internal abstract void SwitchMediaStreamAsync(MediaStreamDescription mediaStreamDescription);

        protected void ReportOpenMediaCompleted(IDictionary<MediaSourceAttributesKeys, string> mediaStreamAttributes, IEnumerable<MediaStreamDescription> availableMediaStreams)
        {
            if (Element != null) Element.OpenCompleted(this, availableMediaStreams);
        }

        // buffering progress: nothing is shown
        protected void ReportGetSampleProgress(double bufferingProgress) { }

        protected void ReportGetSampleCompleted(MediaStreamSample mediaStreamSample)
        {
            if (Element != null) Element.SampleCompleted(this, mediaStreamSample);
        }

        // the element never seeks (live media)
        protected void ReportSeekCompleted(long timeSeekedTo) { }
    }
}
