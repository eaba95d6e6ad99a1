/*
 * Receives audio capture callbacks and republishes them as events. Start and stop update
 * CurrentState before raising OnStateChange, a format change raises OnAudioFormatChanged, and each
 * captured buffer raises OnData with its timestamp and duration in 100-nanosecond units.
 */
using EvtaFen.Diagnostics;
using System.Windows;
using System.Windows.Media;
namespace EvtaFen.Audio.Devices
{
    public class PCMAudioSink : AudioSink
    {
        public delegate void OnAudioStateChangedArguments(object sender,PCMAudioSinkState newState);
        public event OnAudioStateChangedArguments OnStateChange;
        public delegate void OnDataArguments(object sender,long sampleTime, long duration, byte[] Data);
        public event OnDataArguments OnData;
        public delegate void OnAudioFormatChangeArguments(object sender,AudioFormat newAudioFormat);
        public event OnAudioFormatChangeArguments OnAudioFormatChanged;
        public PCMAudioSinkState CurrentState;
        public PCMAudioSink()
            : base()
        {
        }
        void ChangeState(PCMAudioSinkState NewState)
        {
            CurrentState = NewState;
            // With no subscribers the event is skipped, but CurrentState is still updated, so it
            // can be polled instead.
            if (OnStateChange != null)
            {
                OnStateChange(this, CurrentState);
            }
        }
        protected override void OnCaptureStarted()
        {
            ChangeState(PCMAudioSinkState.Started);
        }

        protected override void OnCaptureStopped()
        {
            ChangeState(PCMAudioSinkState.Stopped);
        }

        protected override void OnFormatChange(AudioFormat audioFormat)
        {
            if (OnAudioFormatChanged != null)
            {
                OnAudioFormatChanged(this, audioFormat);
            }
        }

        /// <summary>
        /// The byte array is handed to subscribers as received; no copy is made here.
        /// </summary>
        protected override void OnSamples(long sampleTimeInHundredNanoseconds, long sampleDurationInHundredNanoseconds, byte[] sampleData)
        {
            if (OnData != null)
            {
                OnData(this, sampleTimeInHundredNanoseconds, sampleDurationInHundredNanoseconds, sampleData);
            }
        }
    }
}
