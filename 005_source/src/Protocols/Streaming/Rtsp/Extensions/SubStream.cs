/*
 * Reassembles one RTSP track's media from interleaved slices and gives it VCR-style play, pause
 * and seek control. AddSlice sends slices on the track's data channel through CreateRtpPacket and
 * then Marshall, which groups packets by RTP timestamp into frames and raises OnFrameComplete as
 * each frame finishes. Slices on the next channel are parsed as RTCP, and their sender report
 * updates the playout buffer. Play, Pause and Seek delegate to the parent session with a list
 * holding only this sub-stream. An ANNOUNCE from the session can signal end of stream.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Collections.Generic;

using EvtaFen.Protocols.Streaming;
using EvtaFen.Network;
using EvtaFen.Protocols.Streaming.Rtp;
using Containers;

namespace EvtaFen.Protocols.Streaming.Rtsp.Extensions
{
    /// <summary>
    /// Per-track settings and counters. MinimumFrameAge is passed to SetExpiry on every new frame.
    /// Play fills RtpInfoInitialTimestamp, Marshall and frame completion raise the totals, and
    /// ClearJitter resets the totals.
    /// </summary>
    public class SubStreamConfiguration
    {
        public SubStreamConfiguration() { }
        public int MinimumFrameAge = 0;
        public uint RtpInfoInitialTimestamp;
        public MediaStreamSource StreamSource;
        public uint TotalPacketsReceived;
        public uint TotalFramesComplete;
    }

    public class SubStream : IVcr
    {
        private OnSubStreamInterleaveData onInterleaveData = null;
        private RTPFrame.FrameCompleteDelegation onFrameComplete = null;
        private OnSubStreamEndOfStreamIndication onEndOfStreamIndication = null;
        private OnSubStreamDisconnect onDisconnect = null;

        public RtspTrackInfo TrackInfo;
        public SubStreamConfiguration Configuration = new SubStreamConfiguration();
        public VcrStates State;
        public bool UseSubStream = true;

        private List<SubStream> localSubStreams;
        private RtspSession parentSession;

        private PlayoutState mediaFrameFilter = new PlayoutState();
        public bool HasDisconnectIndication = false;
        /// <summary>
        /// Incomplete frames keyed by RTP timestamp. Marshall, frame completion, Play and
        /// ClearJitter all lock on this dictionary.
        /// </summary>
        private Dictionary<uint, RTPFrame> marshalledFrames = new Dictionary<uint, RTPFrame>();
        private ExtendedSequenceNumber sequenceNumberHandler = new ExtendedSequenceNumber();

        /// <summary>
        /// Subscribes to the parent's request and disconnect events. The one-element
        /// localSubStreams list lets the session's plural methods act on this track alone.
        /// </summary>
        public SubStream(RtspSession Parent, RtspTrackInfo ti)
        {
            this.State = VcrStates.Uninitialized;
            this.TrackInfo = ti;
            this.parentSession = Parent;
            this.parentSession.OnRequestReceived += new RTSPManager.RequestReceivedCallback(Parent_OnRequestReceived);
            this.parentSession.OnDisconnect += new NetworkOperationCompleteArgs(parentSession_OnDisconnect);
            this.localSubStreams = new List<SubStream>() { this };
            mediaFrameFilter.PlayoutBuffer = new PlayoutBuffer(ti.MediaCapability.ClockResolution);
        }

        public event OnSubStreamInterleaveData OnInterleaveData { add { onInterleaveData += value; } remove { onInterleaveData -= value; } }
        public event RTPFrame.FrameCompleteDelegation OnFrameComplete { add { onFrameComplete += value; } remove { onFrameComplete -= value; } }
        public event OnSubStreamDisconnect OnDisconnect { add { onDisconnect += value; } remove { onDisconnect -= value; } }
        public event OnSubStreamEndOfStreamIndication OnEndOfStreamIndication { add { onEndOfStreamIndication += value; } remove { onEndOfStreamIndication -= value; } }

        /// <summary>
        /// Records the disconnect before raising it, so HasDisconnectIndication is already true
        /// inside handlers.
        /// </summary>
        void parentSession_OnDisconnect(object sender, TransportCompletionParameters e)
        {
            this.HasDisconnectIndication = true;
            if (this.onDisconnect != null)
                this.onDisconnect(this);
        }

        /// <summary>
        /// Reacts only to an ANNOUNCE aimed at this track's URL whose Event-Type header contains
        /// the codec name, compared case-insensitively. It reports the last RTP timestamp Marshall
        /// saw and leaves the response untouched.
        /// </summary>
        void Parent_OnRequestReceived(RTSPRequest request, ref RTSPResponse response)
        {
            if (request.RequestLine.RequestURL.ToString() != this.TrackInfo.trackURL.ToString())
                return;

            if (request.MethodType != MethodTypes.ANNOUNCE)
                return;

            BaseHeader h = request.FindHeader(HeaderTypes.EVENT_TYPE);
            if (h == null)
                return;

            if ((h as EventType).Content.ToUpper().Contains(this.TrackInfo.MediaCapability.Codec.ToString().ToUpper()) == false)
                return;

            if (this.onEndOfStreamIndication != null)
                this.onEndOfStreamIndication(this, this.mediaFrameFilter.MostRecentTimestamp);
        }

        /// <summary>
        /// With ChannelID 0, RTP arrives on channel 0 and RTCP on channel 1. Custom-codec tracks
        /// return before anything, so even the raw-slice event is not raised for them. Non-data
        /// slices skip parsing but are still forwarded.
        /// </summary>
        public void AddSlice(InterleaveSlice slice)
        {
            if (this.TrackInfo.MediaCapability.Codec == EvtaFen.Protocols.Streaming.Codec.Custom)
                return;
            if (slice.SliceType == InterleaveContentType.DATA)
            {
                if (slice.Channel == this.TrackInfo.ChannelID)
                {
                    Marshall(CreateRtpPacket(slice));
                }
                else if(slice.Channel == (TrackInfo.ChannelID + 1))
                {
                    RTCPCompoundPacket cp = new RTCPCompoundPacket();
                    UInt32 position = 0;
                    cp.ParseData(slice.Buffer, ref position);
                    // Only the first sender report in the compound packet updates the playout
                    // buffer.
                    foreach (RTCPPacket p in cp.Packets)
                    {
                        if (p.PacketType == RTCPType.SR)
                        {
                            mediaFrameFilter.PlayoutBuffer.Update(p as RTCPSR);
                            break;
                        }
                    }
                }
            }
            if(this.onInterleaveData != null)
                this.onInterleaveData(this,slice);
        }
        /// <summary>
        /// Stores the cut-off timestamp in the playout state and moves the playout buffer's sync
        /// point to the same value.
        /// </summary>
        public void EnableTimestampFilter(UInt32 timestamp)
        {
            this.mediaFrameFilter.FilterUntilTimestamp = timestamp;
            this.mediaFrameFilter.FilterPackets = true;
            this.mediaFrameFilter.PlayoutBuffer.ResetSyncTimestamp(timestamp);
        }

        /// <summary>
        /// H263 packets are wrapped as RTP4629. Each sub-stream has its own sequence handler, so
        /// its state carries across this track's packets only. That handler takes the 16-bit wire
        /// number and returns the number the packet keeps.
        /// </summary>
        internal RTPPacket CreateRtpPacket(InterleaveSlice Slice)
        {
            RTPPacket p = new RTPPacket(Slice.Buffer);
            if (this.TrackInfo.MediaCapability.Codec == Codec.H263)
            {
                p = new RTP4629(p);
            }

            p.SequenceNumber = sequenceNumberHandler.GetNextSequenceNumber((ushort)p.SequenceNumber);

            return p;
        }

        /// <summary>
        /// A paused stream is resumed, and any other state issues a fresh play. If either path
        /// fails, the state becomes Error.
        /// </summary>
        public bool Play()
        {
            if (this.State == VcrStates.Pause)
            {
                if (this.parentSession.ResumeSubStreams(this.localSubStreams) == true)
                {
                    this.State = VcrStates.Play;
                    return (true);
                }
            }
            else
            {
                // While this lock is held, frame-completion callbacks block until the play request
                // and the RTP-Info read finish.
                lock (this.marshalledFrames)
                {
                    if(this.parentSession.PlaySubStreams(this.localSubStreams) == true)
                    {
                         if (this.TrackInfo.MediaCapability.InfoHeader != null)
                        {
                            RTPInfo rtpInfo = this.TrackInfo.MediaCapability.InfoHeader;
                            // If several RTP-Info entries match the track URL, the last one sets
                            // the initial timestamp.
                            foreach (RTPInfoStreamURL track in rtpInfo.Tracks)
                            {
                                if(track.Url.ToString() == this.TrackInfo.trackURL.ToString())
                                    Configuration.RtpInfoInitialTimestamp = (UInt32)track.RtpTime;
                            }
                        }
                        this.State = VcrStates.Play;
                        return (true);
                    }
                }
            }
            this.State = VcrStates.Error;
            return (false);
        }

        public bool Pause()
        {
            if (this.parentSession.PauseSubStreams(this.localSubStreams) == true)
            {
                this.State = VcrStates.Pause;
                return (true);
            }
            this.State = VcrStates.Error;
            return (false);
        }
        /// <summary>
        /// The stream is paused before seeking. On success the state stays Pause, so the caller
        /// must call Play to restart. A failed pause or seek sets Error.
        /// </summary>
        public bool Seek(TimeSpan Position)
        {
            if (this.parentSession.PauseSubStreams(this.localSubStreams) == true)
            {
                this.State = VcrStates.Pause;

                if (this.parentSession.SeekSubStreams(this.localSubStreams, Position))
                {
                    return(true);
                }
            }
            this.State = VcrStates.Error;
            return (false);
        }

        /// <summary>
        /// For packets timestamped 1000, 1000 and 2000, the first packet creates frame 1000 and
        /// caches it. The second joins that cached frame. The third creates frame 2000 and replaces
        /// the cache, while frame 1000 waits in marshalledFrames until it completes.
        /// </summary>
        private void Marshall(RTPPacket Packet)
        {
            Configuration.TotalPacketsReceived++;

            this.mediaFrameFilter.MostRecentTimestamp = Packet.Timestamp;

            RTPFrame frame = null;

            if (this.mediaFrameFilter.CachedFrame != null && this.mediaFrameFilter.CachedFrame.Timestamp == Packet.Timestamp)
            {
                this.mediaFrameFilter.CachedFrame.AddPacket(Packet);
                return;
            }

            switch (TrackInfo.MediaCapability.Codec)
            {
                case (Codec.H264): frame = new H264Frame() { HasDuplicateMarkers = false }; break;
                default: frame = new RTPFrame(); break;
            }

                // Presentation times are computed on the packet first, then copied onto the new
                // frame.
                this.mediaFrameFilter.PlayoutBuffer.SetPresentationTime(Packet);
                frame.OnFrameComplete += new RTPFrame.FrameCompleteDelegation(RTPFrame_OnFrameComplete);
                frame.SetExpiry(this.Configuration.MinimumFrameAge);
                frame.PresentationTime = Packet.PresentationTime;
                frame.RelativePresentationTime = Packet.RelativePresentationTime;

                this.mediaFrameFilter.CachedFrame = frame;

                frame.AddPacket(Packet);

                // A frame that completes on its first packet has already fired its completion
                // handler, so it is never stored.
                if (frame.FrameComplete == false)
                {
                    lock (this.marshalledFrames)
                    {
                        this.marshalledFrames[frame.Timestamp] = frame;
                    }
                }
        }

        /// <summary>
        /// Removes the frame by timestamp, then reports it only when a subscriber exists and the
        /// frame was not purged. TotalFramesComplete counts only reported frames.
        /// </summary>
        private void RTPFrame_OnFrameComplete(object Frame)
        {
            lock (this.marshalledFrames)
            {
                this.marshalledFrames.Remove((Frame as RTPFrame).Timestamp);
            }
            if (this.onFrameComplete != null && (Frame as RTPFrame).IsPurgable == false)
            {
                Configuration.TotalFramesComplete++;
                this.onFrameComplete(Frame);
            }
        }

        /// <summary>
        /// Marks every pending frame purgable so a later completion of that frame is not reported,
        /// then drops them all and zeroes both counters.
        /// </summary>
        public void ClearJitter()
        {
            Configuration.TotalFramesComplete = Configuration.TotalPacketsReceived = 0;
            lock (this.marshalledFrames)
            {
                foreach (RTPFrame f in this.marshalledFrames.Values)
                {
                    f.IsPurgable = true;
                }
                this.marshalledFrames.Clear();
            }
            Configuration.TotalFramesComplete = 0;
        }
    }
}
