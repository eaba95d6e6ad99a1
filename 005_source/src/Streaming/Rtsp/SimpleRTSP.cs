/*
 * Runs a client RTSP session over interleaved transport and turns the incoming RTP and RTCP stream
 * into audio packets and assembled video frames. A caller invokes Open, then Play, then Close.
 * Open drives DESCRIBE and SETUP through a background state-machine thread. Play starts a second
 * thread that drains the video frame buffer. Close sends TEARDOWN when playing and joins both
 * threads. The caller, the two threads and the manager's response and data callbacks share the
 * State field and two auto-reset events: callers wait on stateEvent, while the state thread waits
 * on setupEvent during track setup. Audio from HandleInterleaveData is passed on at once, while
 * video is grouped by RTP timestamp and released by ProcessFrames.
 */
namespace EvtaFen.Protocols.Streaming.Rtsp
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using EvtaFen.Helpers;
    using EvtaFen.Network;
    using EvtaFen.Protocols.Streaming.Rtp;
    using EvtaFen.Protocols.Streaming.Sdp;
    using EvtaFen.Video.H264;

    /// <summary>
    /// The codec, size, clock and range fields are public and hold what ParseDescription and
    /// SetupTracks found, so callers can read them after Open returns true.
    /// </summary>
    public class SimpleRTSP
    {
        #region Constructors and Destructors

        /// <summary>
        /// Only allocates and sets defaults; no network work happens until Open. The defaults are
        /// an unlimited state wait, a 70-frame playout buffer, and a 5000 ms keep-alive period
        /// whose type NONE means nothing is sent until KeepAliveType is changed.
        /// </summary>
        public SimpleRTSP()
        {
            this.stateEvent = new AutoResetEvent(false);
            this.setupEvent = new AutoResetEvent(false);
            this.rtspManager = new RTSPManager();

            // -1 is Timeout.Infinite for WaitOne, so the parameterless WaitForState used by Play
            // waits without limit unless a caller changes this.
            this.StateTimeout = -1;
            this.isRunning = false;
            this.State = SimpleState.NONE;

            this.videoCodec = VideoCodecs.NONE;
            this.audioCodec = AudioCodecs.NONE;

            // 0xff marks a channel as unassigned; together with the false presence flags below it
            // keeps HandleInterleaveData from matching any slice until SetupTracks reads real
            // channel numbers from the server.
            this.videoRTPChannel = this.audioRTPChannel = this.videoRTCPChannel = this.audioRTCPChannel = 0xff;
            this.videoChannelsPresent = this.audioChannelsPresent = false;

            // When true, SetupTracks reads each SETUP response's Transport header to learn the
            // interleaved channels; nothing in this class sets it to false.
            this.readSetupTransport = true;

            this.videoFrames = new Dictionary<uint, RTPFrame>();
            this.videoSequence = new ExtendedSequenceNumber();
            this.audioSequence = new ExtendedSequenceNumber();

            this.videoJitter = new InterArrivalJitter();
            this.audioJitter = new InterArrivalJitter();

            this.PlayoutBufferItemThreshold = 70;

            // MaxValue is a sentinel meaning no keep-alive period has started; RunStateMachine
            // replaces it with the current time on its first pass in WAIT_TERMINATION, so the
            // first keep-alive goes out one full KeepAliveFrequency later.
            this.lastKeepAlive = DateTime.MaxValue;

            this.KeepAliveFrequency = 5000;
            this.KeepAliveType = KeepAliveType.NONE;

            this.audioElapsed = this.videoElapsed = 0;
            // Arrival times start at construction, so the arrival-delta properties measure from
            // here until the first packet of each kind arrives.
            this.lastAudioArrival = DateTime.Now;
            this.lastVideoArrival = DateTime.Now;
        }

        #endregion

        #region Public Events

        /// <summary>
        ///     When audio data has been depacketized from rtp, this callback will be fired.
        /// </summary>
        public event OnChannelData OnAudioData
        {
            // Lock-free subscribe: read the current delegate, build the combined one, and publish
            // it only if no other thread changed the field meanwhile; otherwise retry with the
            // fresh value. Every event in this class uses the same loop.
            add
            {
                OnChannelData current, updated;
                do
                {
                    current = this.onAudioData;
                    updated = (OnChannelData)Delegate.Combine(current, value);
                }
                while (Interlocked.CompareExchange(ref this.onAudioData, updated, current) != current);
            }

            // Removal uses the same compare-and-swap retry; removing a handler that was never
            // added leaves the delegate unchanged, so the exchange succeeds on its first pass.
            remove
            {
                OnChannelData current, updated;
                do
                {
                    current = this.onAudioData;
                    updated = (OnChannelData)Delegate.Remove(current, value);
                }
                while (Interlocked.CompareExchange(ref this.onAudioData, updated, current) != current);
            }
        }
        /// <summary>
        ///     When video data has been depacketized from rtp, this callback will be fired.
        /// </summary>
        public event OnCompleteFrame OnVideoData
        {
            // Handlers receive each frame on the rtp thread inside ProcessFrames while the frame
            // buffer lock is held, so a slow handler also delays AddVideoPacket for incoming
            // packets.
            add
            {
                OnCompleteFrame current, updated;
                do
                {
                    current = this.onVideoData;
                    updated = (OnCompleteFrame)Delegate.Combine(current, value);
                }
                while (Interlocked.CompareExchange(ref this.onVideoData, updated, current) != current);
            }

            remove
            {
                OnCompleteFrame current, updated;
                do
                {
                    current = this.onVideoData;
                    updated = (OnCompleteFrame)Delegate.Remove(current, value);
                }
                while (Interlocked.CompareExchange(ref this.onVideoData, updated, current) != current);
            }
        }
        /// <summary>
        ///     If the camera or streaming server ends the session or the connection drops, this
        ///     callback will be fired.
        /// </summary>
        public event OnDisconnect OnDisconnect
        {
            // Raised from HandleDisconnect when the manager raises its own OnDisconnect, and from
            // HandleInterleaveData when an RTCP BYE arrives during playback.
            add
            {
                OnDisconnect current, updated;
                do
                {
                    current = this.onDisconnect;
                    updated = (OnDisconnect)Delegate.Combine(current, value);
                }
                while (Interlocked.CompareExchange(ref this.onDisconnect, updated, current) != current);
            }

            remove
            {
                OnDisconnect current, updated;
                do
                {
                    current = this.onDisconnect;
                    updated = (OnDisconnect)Delegate.Remove(current, value);
                }
                while (Interlocked.CompareExchange(ref this.onDisconnect, updated, current) != current);
            }
        }
        /// <summary>
        ///     All logging output will be handled through this callback.
        /// </summary>
        public event LogEventCallback OnLog
        {
            // Receives the manager's log lines through HandleLog; nothing reaches this event until
            // Open subscribes that handler.
            add
            {
                LogEventCallback current, updated;
                do
                {
                    current = this.onLog;
                    updated = (LogEventCallback)Delegate.Combine(current, value);
                }
                while (Interlocked.CompareExchange(ref this.onLog, updated, current) != current);
            }

            remove
            {
                LogEventCallback current, updated;
                do
                {
                    current = this.onLog;
                    updated = (LogEventCallback)Delegate.Remove(current, value);
                }
                while (Interlocked.CompareExchange(ref this.onLog, updated, current) != current);
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets the current playback time of the stream in seconds.
        /// </summary>
        public double ElapsedTime
        {
            get
            {
                // Prefers the audio value whenever an audio codec was found in the description,
                // falling back to video; both values only change through SetAudioElapsed and
                // SetVideoElapsed.
                return this.audioCodec != AudioCodecs.NONE ? this.audioElapsed : this.videoElapsed;
            }
        }

        /// <summary>
        ///     Gets the time passed since the last audio packet arrived.
        /// </summary>
        public TimeSpan AudioArrivalDelta
        {
            get
            {
                // Only RTP slices on the audio channel refresh the timestamp; RTCP traffic does
                // not.
                return DateTime.Now - this.lastAudioArrival;
            }
        }

        /// <summary>
        ///     Gets the time passed since the last video packet arrived.
        /// </summary>
        public TimeSpan VideoArrivalDelta
        {
            get
            {
                // Refreshed per packet rather than per completed frame, so partially received
                // frames still reset this delta.
                return DateTime.Now - this.lastVideoArrival;
            }
        }

        /// <summary>
        /// Forwards straight to the manager's setting; this class never reads it itself.
        /// </summary>
        public int NetworkThrottle
        {
            get
            {
                return this.rtspManager.NetworkThrottle;
            }

            set
            {
                this.rtspManager.NetworkThrottle = value;
            }
        }

        #endregion

        #region Fields

        /// <summary>
        ///     The type of rtsp command that is issued at a set interval to keep the rtsp
        ///     controller-server connection alive.
        /// </summary>
        public KeepAliveType KeepAliveType;

        /// <summary>
        /// Each new video frame gets this value plus one as the first argument to SetExpiry in
        /// AddVideoPacket; ProcessFrames only releases frames whose IsExpired reports true.
        /// </summary>
        public int MinimumFrameAge = 2500;

        /// <summary>
        ///     Indicates the state of the video stream
        /// </summary>
        public SimpleState State;

        /// <summary>
        ///     The amount of millisconds to wait before timing out from a rtsp command issued.
        /// </summary>
        public int StateTimeout;

        /// <summary>
        /// Milliseconds between keep-alive rounds in WAIT_TERMINATION; 0 turns them off. The state
        /// thread checks every 100 ms, so a round can start up to that much later than the period.
        /// </summary>
        public int KeepAliveFrequency;
        /// <summary>
        /// Built from the H264 sprop-parameter-sets fmtp value in ParseDescription; its metrics
        /// supply videoWidth and videoHeight.
        /// </summary>
        public H264ParameterSet h264ParameterSet;

        /// <summary>
        /// Start and end of the presentation range parsed from the SDP range attribute; either
        /// becomes 0 when its text does not parse.
        /// </summary>
        public double RangeEnd;
        public double RangeStart;
        public int audioBitrate;
        /// <summary>
        /// RTP clock rate of the audio track in ticks per second, set from static payload types or
        /// the rtpmap text, and used by GetAudioPT to turn timestamp differences into seconds.
        /// </summary>
        public double audioClock;
        public string audioConfig;
        public int audioChannelNumber;
        public AudioCodecs audioCodec;

        /// <summary>
        /// Upper bound on buffered video frames; at or above it AddVideoPacket evicts the frame
        /// with the lowest sequence number before adding a new one. A value of 0 or less disables
        /// eviction.
        /// </summary>
        public int PlayoutBufferItemThreshold;
        public bool audioChannelsPresent;
        public string videoConfig;
        public VideoCodecs videoCodec;
        public bool videoChannelsPresent;
        public int videoHeight;

        public int videoWidth;

        private LogEventCallback onLog;
        private OnChannelData onAudioData;
        private OnCompleteFrame onVideoData;
        private OnDisconnect onDisconnect;

        private string rtspResource;
        /// <summary>
        /// Signaled when a DESCRIBE, PLAY or TEARDOWN exchange finishes or fails, and when SETUP
        /// completes or fails; Open and Play wait on it through WaitForState.
        /// </summary>
        private AutoResetEvent stateEvent;
        /// <summary>
        /// Signaled by HandleResponse for any response in WAIT_SETUP, and by Close; SetupTracks
        /// blocks on it after sending each SETUP.
        /// </summary>
        private AutoResetEvent setupEvent;
        private RTSPManager rtspManager;
        /// <summary>
        /// Cleared by Close; both worker loops exit on their next check, and HandleInterleaveData
        /// ignores data once it is false.
        /// </summary>
        private bool isRunning;
        private Thread spinThread;
        private Thread rtpThread;

        /// <summary>
        /// Video RTP clock rate; ParseDescription sets 90000 unless the rtpmap text starting at
        /// 90000 parses as a different integer.
        /// </summary>
        private double videoClock;
        private byte videoRTPChannel;
        private byte videoRTCPChannel;
        private byte audioRTPChannel;
        private byte audioRTCPChannel;

        /// <summary>
        /// Time of the last keep-alive round, or the MaxValue sentinel before the first one.
        /// </summary>
        private DateTime lastKeepAlive;
        /// <summary>
        /// Hold the last media format number that parsed as an integer, because they are the out
        /// targets of TryParse in ParseDescription.
        /// </summary>
        private int videoType;
        private int audioType;

        /// <summary>
        /// Map each packet's 16-bit sequence number to the extended value that is written back into
        /// the packet and later reported as the highest sequence received.
        /// </summary>
        private ExtendedSequenceNumber videoSequence;
        private ExtendedSequenceNumber audioSequence;
        /// <summary>
        /// Feed the per-track InterArrivalJitter value that RTCP receiver reports carry.
        /// </summary>
        private InterArrivalJitter videoJitter;
        private InterArrivalJitter audioJitter;

        private bool readSetupTransport;
        /// <summary>
        /// Video frames under assembly, keyed by RTP timestamp so all packets of one frame collect
        /// in one entry; every access takes a lock on this dictionary.
        /// </summary>
        private Dictionary<uint, RTPFrame> videoFrames;

        /// <summary>
        /// First RTCP sender report seen on each track; later reports are not stored, so this stays
        /// the fixed reference point for GetVideoPT and GetAudioPT.
        /// </summary>
        private RTCPSR videoSenderReport;
        private RTCPSR audioSenderReport;

        private double audioElapsed;
        private double videoElapsed;
        private DateTime lastAudioArrival;
        private DateTime lastVideoArrival;

        /// <summary>
        /// Timestamp and running seconds for the fallback presentation time used before any sender
        /// report arrives; a timestamp of 0 means no packet has been seen yet.
        /// </summary>
        private uint lastVideoTimestamp;
        private uint lastAudioTimestamp;
        private double videoPts;
        private double audioPts;

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Returns seconds since the audio sender report's RTP timestamp once one exists, otherwise
        /// a running sum of timestamp steps, so the two modes have different zero points.
        /// </summary>
        public double GetAudioPT(RTPPacket packet)
        {
            if (this.audioSenderReport != null)
            {
                // Example: timestamp 168000, report timestamp 160000 and clock 8000 give (168000 -
                // 160000) / 8000 = 1.0 second.
                return (packet.Timestamp - this.audioSenderReport.RTPTimestamp) / this.audioClock;
            }

            // 0 serves as the unset marker, so the first packet becomes the base and adds nothing
            // to the running sum.
            if (this.lastAudioTimestamp == 0)
            {
                this.lastAudioTimestamp = packet.Timestamp;
            }

            // Example at 8000 Hz: timestamps 1000 then 1160 return 0 and then 0.02 seconds.
            this.audioPts += (packet.Timestamp - this.lastAudioTimestamp) / this.audioClock;
            this.lastAudioTimestamp = packet.Timestamp;

            return this.audioPts;
        }

        /// <summary>
        /// Same scheme as GetAudioPT but for whole frames and the video clock, with frames earlier
        /// than the sender report clamped to zero.
        /// </summary>
        public double GetVideoPT(RTPFrame frame)
        {
            if (this.videoSenderReport != null)
            {
                // A frame stamped before the report's RTP timestamp has no positive offset, so it
                // is reported as time 0.
                if (frame.Timestamp < this.videoSenderReport.RTPTimestamp)
                {
                    return 0;
                }

                // Example at 90000 Hz: frame 99000 against report 90000 gives 9000 / 90000 = 0.1
                // second.
                return Math.Abs(frame.Timestamp - this.videoSenderReport.RTPTimestamp) / this.videoClock;
            }

            if (this.lastVideoTimestamp == 0)
            {
                this.lastVideoTimestamp = frame.Timestamp;
            }

            // Accumulates each step from the previous frame, so frames must be passed in playout
            // order for the sum to grow steadily.
            this.videoPts += (frame.Timestamp - this.lastVideoTimestamp) / this.videoClock;
            this.lastVideoTimestamp = frame.Timestamp;

            return this.videoPts;
        }

        /// <summary>
        ///     Stops all video threads and releases any resoruces held by video thread so that
        ///     the video component can be safely released.
        /// </summary>
        /// <returns>True if the session was never opened or has been torn down, otherwise false.</returns>
        public bool Close()
        {
            // A session that was never opened has no threads or connection, so there is nothing to
            // stop.
            if (this.State == SimpleState.NONE)
            {
                return true;
            }

            // Hands TEARDOWN to the state thread and gives it half a second to send it and, if the
            // server answers, reach TERMINATED before the connection is stopped.
            if (this.State == SimpleState.WAIT_TERMINATION)
            {
                this.State = SimpleState.TEARDOWN;
                Thread.Sleep(500);
            }

            // Stopping the manager before clearing isRunning ends incoming data before the loops
            // are told to exit.
            this.rtspManager.Stop();
            this.rtspManager.Close();
            this.isRunning = false;

            // The rtp thread leaves ProcessFramesLoop within about one 10 ms sleep after isRunning
            // turns false.
            if (this.rtpThread != null)
            {
                this.rtpThread.Join();
            }

            if (this.spinThread != null)
            {
                // Releases a SetupTracks call that may still be blocked on setupEvent, otherwise
                // the state thread could never reach its isRunning check and Join would not
                // return.
                this.setupEvent.Set();
                this.spinThread.Join();
            }

            // True only if the TEARDOWN response arrived in time; a session closed before Play
            // returns false here.
            return this.State == SimpleState.TERMINATED;
        }

        /// <summary>
        /// Connects, starts the state thread, then runs DESCRIBE and SETUP one after the other,
        /// waiting up to 7000 ms for each. Returns true only when SETUP_COMPLETE is reached, after
        /// which Play may be called.
        /// </summary>
        public bool Open(EndPoint domain, string rtspResource)
        {
            this.rtspResource = rtspResource;

            bool initialized = this.rtspManager.Init(domain, this.rtspResource);

            if (!initialized)
            {
                return false;
            }

            // Handlers are attached only after Init succeeds; a failed Init or Start returns false
            // with no thread started.
            this.rtspManager.OnResponseReceived += this.HandleResponseReceived;
            this.rtspManager.OnLog += this.HandleLog;

            bool started = this.rtspManager.Start();

            if (!started)
            {
                return false;
            }

            this.isRunning = true;

            // The thread starts while State is still NONE, where it only sleeps, so setting
            // DESCRIBE next is what makes it send the request.
            this.spinThread = new Thread(this.RunStateMachine);
            this.spinThread.Name = @"RTSP Spin Thread";
            this.spinThread.Start();

            var stopClock = new StopClock("RTSP Describe");
            this.State = SimpleState.DESCRIBE;

            // On timeout WaitForState sets ERROR. On success HandleResponse has parsed the
            // description but left State at WAIT_DESCRIBE, and Open moves on itself.
            this.WaitForState(7000);
            stopClock.LogDuration();

            if (this.State == SimpleState.ERROR)
            {
                return false;
            }

            stopClock.Reset("RTSP Setup");
            // SETUP uses the codecs found while parsing the description to decide which tracks to
            // set up.
            this.State = SimpleState.SETUP;
            this.WaitForState(7000);
            stopClock.LogDuration();

            return this.State == SimpleState.SETUP_COMPLETE;
        }

        /// <summary>
        /// Requires a completed SETUP, starts the frame-draining thread, attaches the data and
        /// disconnect handlers, then asks the state thread to send PLAY and waits for the reply
        /// using StateTimeout.
        /// </summary>
        public bool Play()
        {
            if (this.State != SimpleState.SETUP_COMPLETE)
            {
                return false;
            }

            // The drain thread runs before data handlers are attached, so frames buffered by the
            // first packets are processed at once.
            this.rtpThread = new Thread(this.ProcessFramesLoop);
            this.rtpThread.Name = @"RTSP Rtp Thread";
            this.rtpThread.Start();

            this.rtspManager.OnInterleaveData += this.HandleInterleaveData;
            this.rtspManager.OnDisconnect += this.HandleDisconnect;

            this.State = SimpleState.PLAY;

            this.WaitForState();

            // WAIT_TERMINATION is the state HandleResponse sets after a valid PLAY reply; any
            // other state means failure or timeout.
            return this.State == SimpleState.WAIT_TERMINATION;
        }

        /// <summary>
        /// Does nothing if either value is null or empty, so credentials are only forwarded as a
        /// complete pair; call before Open for the manager to use them on the first request.
        /// </summary>
        public void SetCredentials(string username, string password)
        {
            if (string.IsNullOrEmpty(username))
            {
                return;
            }

            if (string.IsNullOrEmpty(password))
            {
                return;
            }

            this.rtspManager.SetCredentials(username, password);
        }

        /// <summary>
        /// Stores and returns the value so a caller can assign and use it in one expression;
        /// ElapsedTime reads it back.
        /// </summary>
        public double SetAudioElapsed(double pts)
        {
            return this.audioElapsed = pts;
        }

        public double SetVideoElapsed(double pts)
        {
            return this.videoElapsed = pts;
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Handles messages from rtsp manager
        /// </summary>
        /// <param name="response"></param>
        private void HandleResponseReceived(RTSPResponse response)
        {
            this.HandleResponse(response);
        }

        private void HandleLog(string data)
        {
            if (this.onLog != null)
            {
                this.onLog(data);
            }
        }

        private void HandleDisconnect(object sender, TransportCompletionParameters parameters)
        {
            if (this.onDisconnect != null)
            {
                this.onDisconnect();
            }
        }

        /// <summary>
        /// Interprets each response by the current waiting state; responses that arrive in any
        /// other state are ignored, which is why the state thread switches to a WAIT state before
        /// sending.
        /// </summary>
        private void HandleResponse(RTSPResponse response)
        {
            switch (this.State)
            {
                // Parses the SDP before setting stateEvent so that Open sees the codec and channel
                // fields filled when its wait returns.
                case SimpleState.WAIT_DESCRIBE:
                    if (!this.ValidateResponse(response, MethodTypes.DESCRIBE))
                    {
                        break;
                    }

                    {
                        var stopClock = new StopClock("RTSP Describe Response Parse");
                        this.ParseDescription(response);
                        this.stateEvent.Set();

                        stopClock.LogDuration();
                    }

                    break;

                // Any SETUP response wakes SetupTracks without validation here; SetupTracks checks
                // the Transport header itself.
                case SimpleState.WAIT_SETUP:
                    this.setupEvent.Set();
                    break;

                case SimpleState.WAIT_PLAY:
                    if (!this.ValidateResponse(response, MethodTypes.PLAY))
                    {
                        break;
                    }

                    this.State = SimpleState.WAIT_TERMINATION;
                    this.stateEvent.Set();

                    break;

                case SimpleState.WAIT_TEARDOWN:
                    if (!this.ValidateResponse(response, MethodTypes.TEARDOWN))
                    {
                        break;
                    }

                    this.State = SimpleState.TERMINATED;
                    this.stateEvent.Set();

                    break;
            }
        }

        /// <summary>
        /// Accepts status 200 or 401 and then requires that the request the manager matches to this
        /// response used the expected method. Any other outcome sets ERROR and wakes the waiter, so
        /// a failed check also ends the caller's wait early.
        /// </summary>
        private bool ValidateResponse(RTSPResponse response, MethodTypes validate)
        {
            int responseCode = response.ResponseLine.ResponseCode;

            if (responseCode != 200 && responseCode != 401)
            {
                this.State = SimpleState.ERROR;
                this.stateEvent.Set();
                return false;
            }

            RTSPRequest request = this.rtspManager.FindRequest(response);

            if (request.MethodType != validate)
            {
                this.State = SimpleState.ERROR;
                this.stateEvent.Set();

                return false;
            }

            return true;
        }

        private SimpleState WaitForState()
        {
            return this.WaitForState(this.StateTimeout);
        }

        /// <summary>
        /// AutoResetEvent releases one waiter and resets itself, so each wait consumes exactly one
        /// Set; on timeout State becomes ERROR, overwriting whatever state the session was in.
        /// </summary>
        private SimpleState WaitForState(int timeout)
        {
            bool signaled = this.stateEvent.WaitOne(timeout);

            if (!signaled)
            {
                this.State = SimpleState.ERROR;
            }

            return this.State;
        }

        /// <summary>
        /// Calls ProcessFrames again at once while frames keep coming out, and sleeps 10 ms only
        /// when nothing was ready.
        /// </summary>
        private void ProcessFramesLoop()
        {
            while (this.isRunning)
            {
                if (this.ProcessFrames())
                {
                    continue;
                }

                Thread.Sleep(10);
            }
        }

        /// <summary>
        ///     Handles interleaved rtp and rtcp data received from the remote host.
        /// </summary>
        /// <param name="message"></param>
        private void HandleInterleaveData(IEnumerable<InterleaveSlice> message)
        {
            if (!this.isRunning)
            {
                return;
            }

            foreach (var slice in message)
            {
                // Channels are compared only when SetupTracks marked the track present, so slices
                // on unknown channels are dropped.
                if (this.videoChannelsPresent)
                {
                    if (slice.Channel == this.videoRTPChannel)
                    {
                        this.lastVideoArrival = DateTime.Now;

                        var packet = new RTPPacket(slice.Buffer);
                        // The extended sequence number replaces the packet's own before it is
                        // counted, buffered or compared.
                        packet.SequenceNumber = this.videoSequence.GetNextSequenceNumber((ushort)packet.SequenceNumber);
                        RtspTrackInfo v = this.rtspManager.GetTrackInfoByInterleaveChannel(this.videoRTPChannel);

                        if (v != null)
                        {
                            // These per-track counters are what RunStateMachine copies into RTCP
                            // receiver reports.
                            v.TrackData.InterArrivalJitter = (uint)this.videoJitter.Calculate(packet);
                            v.TrackData.OctetsReceived += packet.DataSize;
                            v.TrackData.PacketReceived++;
                            v.TrackData.SyncSource = packet.SSRC;

                            // Keeps the maximum, so reordered late packets do not lower the
                            // reported highest sequence.
                            if (v.TrackData.HighestSequenceReceived < packet.SequenceNumber)
                            {
                                v.TrackData.HighestSequenceReceived = packet.SequenceNumber;
                            }
                        }

                        this.AddVideoPacket(packet);
                    }

                    if (slice.Channel == this.videoRTCPChannel)
                    {
                        var rtcpPacket = new RTCPCompoundPacket();
                        uint ptr = 0;
                        rtcpPacket.ParseData(slice.Buffer, ref ptr);

                        foreach (RTCPPacket rtcpPacketInPacket in rtcpPacket.Packets)
                        {
                            if (rtcpPacketInPacket.PacketType == RTCPType.SR)
                            {
                                // Track statistics are keyed by the RTP channel, so the RTCP
                                // handler looks up the track with the RTP channel number, not the
                                // RTCP one.
                                RtspTrackInfo v = this.rtspManager.GetTrackInfoByInterleaveChannel(this.videoRTPChannel);
                                var senderReport = rtcpPacketInPacket as RTCPSR;

                                if (v != null)
                                {
                                    v.TrackData.LastReceivedSR = DateTime.Now;
                                    // The middle 32 bits of the NTP time, together with the
                                    // arrival time, let a receiver report state LastSRTimestamp
                                    // and the delay since that report.
                                    v.TrackData.LastSRTimestamp = senderReport.NtpTime.AsMiddle32;
                                }

                                // Only the first report is kept as the presentation time
                                // reference; later reports refresh the statistics but not the
                                // reference.
                                if (this.videoSenderReport == null)
                                {
                                    this.videoSenderReport = senderReport;
                                }
                            }

                            if (rtcpPacketInPacket.PacketType == RTCPType.BYE)
                            {
                                // A BYE only counts as a disconnect while playing and running, so
                                // a BYE during TEARDOWN or after Close raises nothing.
                                if (this.onDisconnect != null && this.isRunning && this.State == SimpleState.WAIT_TERMINATION)
                                {
                                    this.onDisconnect();
                                }
                            }
                        }
                    }
                }

                if (this.audioChannelsPresent)
                {
                    if (slice.Channel == this.audioRTPChannel)
                    {
                        this.lastAudioArrival = DateTime.Now;
                        var packet = new RTPPacket(slice.Buffer);
                        packet.SequenceNumber = this.audioSequence.GetNextSequenceNumber((ushort)packet.SequenceNumber);
                        RtspTrackInfo v = this.rtspManager.GetTrackInfoByInterleaveChannel(this.audioRTPChannel);

                        if (v != null)
                        {
                            v.TrackData.InterArrivalJitter = (uint)this.audioJitter.Calculate(packet);
                            v.TrackData.OctetsReceived += packet.DataSize;
                            v.TrackData.PacketReceived++;
                            v.TrackData.SyncSource = packet.SSRC;

                            if (v.TrackData.HighestSequenceReceived < packet.SequenceNumber)
                            {
                                v.TrackData.HighestSequenceReceived = packet.SequenceNumber;
                            }
                        }

                        // Audio is not buffered or reordered; each packet is handed out in arrival
                        // order on the thread that delivered the slice.
                        if (this.onAudioData != null)
                        {
                            this.onAudioData(packet);
                        }
                    }

                    if (slice.Channel == this.audioRTCPChannel)
                    {
                        var rtcpPacket = new RTCPCompoundPacket();
                        uint ptr = 0;
                        rtcpPacket.ParseData(slice.Buffer, ref ptr);

                        foreach (RTCPPacket rtcpPacketInPacket in rtcpPacket.Packets)
                        {
                            if (rtcpPacketInPacket.PacketType == RTCPType.SR)
                            {
                                RtspTrackInfo v = this.rtspManager.GetTrackInfoByInterleaveChannel(this.audioRTPChannel);
                                var senderReport = rtcpPacketInPacket as RTCPSR;

                                if (v != null)
                                {
                                    v.TrackData.LastReceivedSR = DateTime.Now;
                                    v.TrackData.LastSRTimestamp = senderReport.NtpTime.AsMiddle32;
                                }

                                if (this.audioSenderReport == null)
                                {
                                    this.audioSenderReport = senderReport;
                                }
                            }

                            if (rtcpPacketInPacket.PacketType == RTCPType.BYE)
                            {
                                if (this.onDisconnect != null && this.isRunning && this.State == SimpleState.WAIT_TERMINATION)
                                {
                                    this.onDisconnect();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the SDP body of a DESCRIBE response into the range, video codec, size, clock and
        /// config fields and the audio codec, clock, channel count and config fields. A response
        /// without content leaves every field at its previous value.
        /// </summary>
        private void ParseDescription(RTSPResponse response)
        {
            if (response.hasContent)
            {
                var description = (SDPMessage)response.Sdp;

                SDPAttribute sdpRange = description.FindAttribute(@"range");

                if (sdpRange != null)
                {
                    string range = sdpRange.KeyValue.Value;

                    if (sdpRange.KeyValueList.Count == 1)
                    {
                        // We only have a to value
                        bool parsed = double.TryParse(
                            sdpRange.KeyValueList[0].Key, 
                            NumberStyles.Any, 
                            CultureInfo.InvariantCulture, 
                            out this.RangeEnd);

                        if (!parsed)
                        {
                            this.RangeEnd = 0;
                        }
                    }
                    else
                    {
                        // With two or more values the combined text is split on the hyphen, so
                        // 0-30.5 gives RangeStart 0 and RangeEnd 30.5; any other number of parts
                        // leaves both unchanged.
                        string[] ranges = range.Split('-');

                        if (ranges.Length == 2)
                        {
                            bool parsed = double.TryParse(
                                ranges[0], 
                                NumberStyles.Any, 
                                CultureInfo.InvariantCulture, 
                                out this.RangeStart);

                            if (!parsed)
                            {
                                this.RangeStart = 0;
                            }

                            parsed = double.TryParse(ranges[1], NumberStyles.Any, CultureInfo.InvariantCulture, out this.RangeEnd);

                            if (!parsed)
                            {
                                this.RangeEnd = 0;
                            }
                        }
                    }
                }

                SDPMedia video = description.FindMedia("video");

                if (video != null && video.MediaFormats != null)
                {
                    // Tries formats in listed order; the first one that has an rtpmap decides the
                    // codec and clock, because both exits from the rtpmap branch break out of the
                    // loop.
                    foreach (string mediaFormat in video.MediaFormats)
                    {
                        if (!int.TryParse(mediaFormat, out this.videoType))
                        {
                            continue;
                        }

                        SDPAttribute rtpMap = video.FindRtpMap(mediaFormat);

                        if (rtpMap != null && rtpMap.KeyValueList.Count > 0)
                        {
                            AttributeKeyValue kv = rtpMap.KeyValueList[0];
                            // Codec names are matched on the upper-cased rtpmap key, so a
                            // lower-case h264 or mp4v-es still matches.
                            string upper = kv.Key.ToUpper();

                            if (upper.IndexOf(@"H263-1996") != -1)
                            {
                                this.videoCodec = VideoCodecs.H263_1996;

                                SDPAttribute sdpSendSize = video.FindAttribute(@"x-dimensions");

                                if (sdpSendSize != null && sdpSendSize.KeyValueList.Count > 0)
                                {
                                    string dimensions = sdpSendSize.KeyValueList[0].Key;

                                    int hyphen = dimensions.IndexOf('-');
                                    int width, height;

                                    // Dimensions look like width-height, for example 352-288 gives
                                    // width 352 and height 288; anything without a hyphen or with
                                    // non-numeric parts leaves the size unchanged.
                                    if (hyphen != -1
                                        && int.TryParse(dimensions.Substring(0, hyphen), out width)
                                        && int.TryParse(dimensions.Substring(hyphen + 1), out height))
                                    {
                                        this.videoWidth = width;
                                        this.videoHeight = height;
                                    }
                                }
                            }

                            if (upper.IndexOf(@"H263-2000") != -1 || upper.IndexOf(@"H263-1998") != -1)
                            {
                                this.videoCodec = VideoCodecs.H263_1998;
                            }

                            if (upper.IndexOf("MP4V-ES") != -1)
                            {
                                this.videoCodec = VideoCodecs.MPEG4;

                                SDPAttribute sdpFormatParameters = video.FindAttribute(@"fmtp");

                                if (sdpFormatParameters != null)
                                {
                                    AttributeKeyValue configUri = sdpFormatParameters.FindKeyValue("config");

                                    if (configUri != null)
                                    {
                                        this.videoConfig = configUri.Value;
                                    }

                                    SDPAttribute sdpSendSize = video.FindAttribute("x-dimensions");

                                    if (sdpSendSize != null && sdpSendSize.KeyValueList.Count > 0)
                                    {
                                        string dimensions = sdpSendSize.KeyValueList[0].Key;

                                        int hyphen = dimensions.IndexOf('-');
                                        int width, height;
                                        if (hyphen != -1
                                            && int.TryParse(dimensions.Substring(0, hyphen), out width)
                                            && int.TryParse(dimensions.Substring(hyphen + 1), out height))
                                        {
                                            this.videoWidth = width;
                                            this.videoHeight = height;
                                        }
                                    }
                                }
                            }

                            if (upper.IndexOf("H264") != -1)
                            {
                                this.videoCodec = VideoCodecs.H264;

                                SDPAttribute sdpFormatParameters = video.FindAttribute("fmtp");

                                if (sdpFormatParameters != null)
                                {
                                    AttributeKeyValue configUri = sdpFormatParameters.FindKeyValue("sprop-parameter-sets");

                                    if (configUri != null)
                                    {
                                        this.videoConfig = configUri.Value;
                                        // Width and height come from the H264 parameter sets,
                                        // overriding any earlier values, and stay unchanged if
                                        // GetMetrics returns null.
                                        this.h264ParameterSet = new H264ParameterSet(this.videoConfig);

                                        H264Metrics m = this.h264ParameterSet.GetMetrics();

                                        if (m != null)
                                        {
                                            this.videoWidth = m.PixelWidth;
                                            this.videoHeight = m.PixelHeight;
                                        }
                                    }
                                }
                            }

                            // 90000 is the default. The parse below reads from the first
                            // occurrence of 90000 to the end of the key, so H264/90000 yields
                            // 90000, while text with anything after the digits fails to parse and
                            // keeps the default.
                            this.videoClock = 90000;
                            int clockIndex = upper.IndexOf(@"90000");

                            if (clockIndex == -1)
                            {
                                break;
                            }

                            int videoClockRate;

                            if (int.TryParse(upper.Substring(clockIndex), out videoClockRate))
                            {
                                this.videoClock = videoClockRate;
                            }

                            break;
                        }
                    }
                }

                // Get audio information
                {
                    SDPMedia audio = description.FindMedia(@"audio");

                    if (audio != null && audio.MediaFormats != null)
                    {
                        // Static payload types 0 and 8 set the codec and an 8000 Hz clock before
                        // any rtpmap is read; if both are listed, 8 wins because it is checked
                        // second.
                        if (audio.MediaFormats.Contains(@"0"))
                        {
                            this.audioCodec = AudioCodecs.G711U;
                            this.audioClock = 8000;
                        }

                        if (audio.MediaFormats.Contains(@"8"))
                        {
                            this.audioCodec = AudioCodecs.G711A;
                            this.audioClock = 8000;
                        }

                        // Unlike video there is no break, so every format with an rtpmap is
                        // examined and the last matching codec name decides audioCodec.
                        foreach (string mediaFormat in audio.MediaFormats)
                        {
                            if (!int.TryParse(mediaFormat, out this.audioType))
                            {
                                continue;
                            }

                            SDPAttribute rtpMap = audio.FindRtpMap(mediaFormat);

                            if (rtpMap != null && rtpMap.KeyValueList.Count > 0)
                            {
                                AttributeKeyValue kv = rtpMap.KeyValueList[0];
                                string upper = kv.Key.ToUpper();

                                if (upper.IndexOf("PCMA/") != -1)
                                {
                                    this.audioCodec = AudioCodecs.G711A;
                                }

                                if (upper.IndexOf("PCMU/") != -1)
                                {
                                    this.audioCodec = AudioCodecs.G711U;
                                }

                                if (upper.IndexOf("AMR/") != -1)
                                {
                                    this.audioCodec = AudioCodecs.AMRNB;
                                    this.audioChannelNumber = 1;

                                    // Example: AMR/8000/1 splits into AMR, 8000 and 1, so the
                                    // clock becomes 8000 and the channel count stays 1.
                                    string[] amrParts = upper.Split('/');
                                    int amrClockRate;

                                    if (amrParts.Length >= 2 && int.TryParse(amrParts[1], out amrClockRate))
                                    {
                                        this.audioClock = amrClockRate;
                                    }
                                }

                                if (upper.IndexOf("MPEG4-GENERIC/") != -1)
                                {
                                    this.audioChannelNumber = 1;

                                    this.audioCodec = AudioCodecs.AAC;

                                    // Example: MPEG4-GENERIC/44100/2 sets the clock to 44100 and
                                    // channels to 2; without a third part the channel count stays
                                    // 1.
                                    string[] parts = upper.Split('/');

                                    if (parts.Length >= 2)
                                    {
                                        int audioClockRate;

                                        if (int.TryParse(parts[1], out audioClockRate))
                                        {
                                            this.audioClock = audioClockRate;
                                        }

                                        int channelNumber;

                                        if (parts.Length == 3 && int.TryParse(parts[2], out channelNumber))
                                        {
                                            this.audioChannelNumber = channelNumber;
                                        }
                                    }

                                    SDPAttribute sdpFormatParamters = audio.FindAttribute("fmtp");

                                    if (sdpFormatParamters != null)
                                    {
                                        AttributeKeyValue configUri = sdpFormatParamters.FindKeyValue("config");

                                        if (configUri != null)
                                        {
                                            this.audioConfig = configUri.Value;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a packet to the frame with the same RTP timestamp, or opens a new frame for it,
        /// evicting old frames first when the buffer is full.
        /// </summary>
        private void AddVideoPacket(RTPPacket packet)
        {
            RTPFrame currentFrame;

            bool videoLock = false;

            try
            {
                // Monitor.Enter with the ref flag records whether the lock was actually taken, so
                // the finally block only exits a lock this call holds.
                Monitor.Enter(this.videoFrames, ref videoLock);

                if (this.videoFrames.ContainsKey(packet.Timestamp))
                {
                    this.videoFrames[packet.Timestamp].AddPacket(packet);
                    return;
                }

                // H264 streams get a frame type that handles H264 payloads; every other codec uses
                // the generic RTP frame.
                currentFrame = this.videoCodec == VideoCodecs.H264 ? new H264Frame() : new RTPFrame();

                // Eviction goes by lowest sequence number, not timestamp. Example with threshold
                // 70: 70 buffered frames and a new timestamp drop one, then the add restores the
                // count to 70.
                while (this.PlayoutBufferItemThreshold > 0 && this.videoFrames.Count >= this.PlayoutBufferItemThreshold)
                {
                    uint oldest = this.videoFrames.OrderBy(entry => entry.Value.LowestSequenceNumber).First().Key;
                    this.videoFrames.Remove(oldest);
                }

                // The expiry is set before the first packet is added, giving each frame time to
                // collect its other packets before ProcessFrames may release it.
                currentFrame.SetExpiry(this.MinimumFrameAge + 1, 0);
                currentFrame.AddPacket(packet);
                this.videoFrames[packet.Timestamp] = currentFrame;
            }
            finally
            {
                if (videoLock)
                {
                    Monitor.Exit(this.videoFrames);
                }
            }
        }

        /// <summary>
        ///     Passes every expired and complete frame on and drops the frames it handled.
        /// </summary>
        /// <returns>True if any frame was passed on.</returns>
        private bool ProcessFrames()
        {
            bool gotframe = false;
            uint lowestTs = 0;
            var remainingFrames = new List<uint>();

            lock (this.videoFrames)
            {
                int count = 0;

                // Frames are visited in sequence order, so callbacks fire in that order and the
                // first delivered frame sets lowestTs.
                foreach (RTPFrame fr in this.videoFrames.Values.OrderBy(fr => fr.LowestSequenceNumber))
                {
                    if (fr.IsExpired && fr.FrameComplete)
                    {
                        if (!gotframe)
                        {
                            // lowestTs is the timestamp of the earliest frame delivered in this
                            // pass, used below to discard anything older that is still incomplete.
                            lowestTs = fr.Timestamp;
                        }

                        gotframe = true;

                        if (this.onVideoData != null)
                        {
                            this.onVideoData(fr);
                        }

                        // Delivered timestamps are collected and removed after the loop, because
                        // removing from the dictionary while the ordered query enumerates it would
                        // throw.
                        remainingFrames.Add(fr.Timestamp);
                    }

                    count++;
                }

                if (gotframe)
                {
                    foreach (uint t in remainingFrames)
                    {
                        this.videoFrames.Remove(t);
                    }

                    // Drop any older frames that are still waiting
                    IEnumerable<KeyValuePair<uint, RTPFrame>> matchingPreviousFrames = this.videoFrames.Where(
                        entry => entry.Key < lowestTs);

                    // Keys are copied to a list first so that removal does not change the
                    // dictionary while the query is being enumerated.
                    List<uint> framesTs = matchingPreviousFrames.Select(entry => entry.Key).ToList();

                    foreach (uint ts in framesTs)
                    {
                        this.videoFrames.Remove(ts);
                    }
                }
            }

            return gotframe;
        }

        /// <summary>
        ///     Drives the rtsp session through its states and sends keep alive messages
        ///     periodically as configured in KeepAliveFrequency. This method blocks.
        /// </summary>
        private void RunStateMachine()
        {
            while (this.isRunning)
            {
                switch (this.State)
                {
                    case SimpleState.NONE:
                        Thread.Sleep(10);
                        break;

                    case SimpleState.DESCRIBE:
                        {
                            var describeClock = new StopClock("RTSP Describe Time");

                            RTSPDescribe describe = this.rtspManager.CreateDescribe();
                            this.State = SimpleState.WAIT_DESCRIBE;
                            this.rtspManager.Send(describe);

                            describeClock.LogDuration();

                            break;
                        }

                    case SimpleState.SETUP:
                        // WAIT_SETUP must be set before SetupTracks sends anything, because only
                        // in that state does HandleResponse signal setupEvent.
                        this.State = SimpleState.WAIT_SETUP;

                        // Runs synchronously on this thread and may set ERROR; afterwards exactly
                        // one Set on stateEvent reports the outcome to Open.
                        this.SetupTracks(this.audioCodec != AudioCodecs.NONE, this.videoCodec != VideoCodecs.NONE);

                        if (this.State == SimpleState.ERROR)
                        {
                            this.stateEvent.Set();
                            break;
                        }

                        this.State = SimpleState.SETUP_COMPLETE;
                        this.stateEvent.Set();
                        break;

                    case SimpleState.PLAY:
                        // Both range arguments are 0.
                        RTSPPlay play = this.rtspManager.CreatePlay(0, 0);
                        this.State = SimpleState.WAIT_PLAY;
                        this.rtspManager.Send(play);
                        break;

                    case SimpleState.WAIT_TERMINATION:
                        // First pass after PLAY succeeds starts the keep-alive period from now
                        // instead of sending at once.
                        if (this.lastKeepAlive == DateTime.MaxValue)
                        {
                            this.lastKeepAlive = DateTime.Now;
                        }

                        if (this.KeepAliveFrequency != 0)
                        {
                            TimeSpan tSpan = DateTime.Now - this.lastKeepAlive;
                            var ts = (long)tSpan.TotalMilliseconds;

                            if (ts >= this.KeepAliveFrequency)
                            {
                                if (this.videoChannelsPresent)
                                {
                                    if ((this.KeepAliveType & KeepAliveType.RTCP) == KeepAliveType.RTCP)
                                    {
                                        RtspTrackInfo tracker = this.rtspManager.GetTrackInfoByInterleaveChannel(this.videoRTPChannel);

                                        if (tracker != null)
                                        {
                                            var compoundPacket = new RTCPCompoundPacket();

                                            var rr = new RTCPRR();
                                            // Video reports use sender SSRC 0 and audio reports
                                            // use 1, so the two report streams carry different
                                            // SSRC values.
                                            rr.SSRC = 0;

                                            RTCPReportBlock reportBlock = rr.AddReportBlock();

                                            reportBlock.CumulativePacketLost = 0;
                                            // The delay since the last sender report is expressed
                                            // in units of 1/65536 second; for example 2.5 seconds
                                            // becomes 163840.
                                            reportBlock.DelayLastSR = (uint)((DateTime.Now - tracker.TrackData.LastReceivedSR).TotalSeconds * 65536);
                                            reportBlock.LastSRTimestamp = tracker.TrackData.LastSRTimestamp;
                                            reportBlock.FractionLost = 0;
                                            reportBlock.InterArrivalJitter = tracker.TrackData.InterArrivalJitter;
                                            reportBlock.SSRC = tracker.TrackData.SyncSource;
                                            // Loss fields are sent as 0; only jitter, the source
                                            // SSRC, the last report timestamp and the highest
                                            // sequence come from the track statistics.
                                            reportBlock.ExtendedHighestSequenceNumberReceived = tracker.TrackData.HighestSequenceReceived;

                                            compoundPacket.AddPacket(rr);

                                            this.rtspManager.Send(compoundPacket.ToByteArray(), this.videoRTCPChannel);
                                        }
                                    }
                                }

                                if (this.audioChannelsPresent)
                                {
                                    if ((this.KeepAliveType & KeepAliveType.RTCP) == KeepAliveType.RTCP)
                                    {
                                        RtspTrackInfo tracker = this.rtspManager.GetTrackInfoByInterleaveChannel(this.audioRTPChannel);

                                        if (tracker != null)
                                        {
                                            var compoundPacket = new RTCPCompoundPacket();

                                            var rr = new RTCPRR();
                                            rr.SSRC = 1;

                                            RTCPReportBlock reportBlock = rr.AddReportBlock();

                                            reportBlock.CumulativePacketLost = 0;
                                            reportBlock.DelayLastSR = (uint)((DateTime.Now - tracker.TrackData.LastReceivedSR).TotalSeconds * 65536);
                                            reportBlock.LastSRTimestamp = tracker.TrackData.LastSRTimestamp;
                                            reportBlock.FractionLost = 0;
                                            reportBlock.InterArrivalJitter = tracker.TrackData.InterArrivalJitter;
                                            reportBlock.SSRC = tracker.TrackData.SyncSource;
                                            reportBlock.ExtendedHighestSequenceNumberReceived = tracker.TrackData.HighestSequenceReceived;

                                            compoundPacket.AddPacket(rr);

                                            this.rtspManager.Send(compoundPacket.ToByteArray(), this.audioRTCPChannel);
                                        }
                                    }
                                }

                                // KeepAliveType is a flag set, so RTCP, OPTIONS and GET_PARAMETER
                                // keep-alives can all be sent in the same round.
                                if ((this.KeepAliveType & KeepAliveType.OPTIONS) == KeepAliveType.OPTIONS)
                                {
                                    RTSPOptions options = this.rtspManager.CreateOptions();
                                    this.rtspManager.Send(options);
                                }

                                if ((this.KeepAliveType & KeepAliveType.GETPARAMETER) == KeepAliveType.GETPARAMETER)
                                {
                                    RTSPGetParameter getParam = this.rtspManager.CreateGetParameter();
                                    this.rtspManager.Send(getParam);
                                }

                                // The period restarts after the round whether or not any message
                                // was actually sent.
                                this.lastKeepAlive = DateTime.Now;
                            }
                        }

                        Thread.Sleep(100);
                        break;

                    case SimpleState.TEARDOWN:
                        // WAIT_TEARDOWN is set before sending so that the reply moves the state to
                        // TERMINATED, which Close checks.
                        RTSPTeardown teardown = this.rtspManager.CreateTeardown();
                        this.State = SimpleState.WAIT_TEARDOWN;

                        this.rtspManager.Send(teardown);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Sends one SETUP per wanted track in track order and waits for each reply before the
        /// next. From each reply it reads the interleaved RTP and RTCP channels that
        /// HandleInterleaveData and the keep-alive reports use, and any missing reply or Transport
        /// header sets ERROR and stops at once.
        /// </summary>
        private void SetupTracks(bool setupAudio, bool setupVideo)
        {
            uint trackChannelId = 0;
            uint trackCount = (uint)this.rtspManager.TrackInfoList.Count;

            while (trackChannelId < trackCount)
            {
                RtspTrackInfo tracker = this.rtspManager.GetTrackInfo(trackChannelId);

                if (tracker.mediaAttribute.Media == @"audio" && setupAudio)
                {
                    // Proposes channels two apart per track index, so track 0 asks for 0 and track
                    // 1 for 2; the server's Transport reply below decides the channels actually
                    // used.
                    uint interLeave = trackChannelId * 2;
                    RTSPSetup setup = this.rtspManager.CreateInterleaveSetup(tracker, interLeave);

                    var setupClock = new StopClock("RTSP Setup Time");

                    this.rtspManager.Send(setup);
                    // Waits without a timeout; a reply of any kind wakes it, and Close also sets
                    // this event so the state thread can finish.
                    this.setupEvent.WaitOne();

                    setupClock.LogDuration();
                    // ERROR can come from ValidateResponse in a racing handler or from
                    // WaitForState timing out in Open.
                    if (this.State == SimpleState.ERROR)
                    {
                        return;
                    }

                    if (this.readSetupTransport)
                    {
                        RTSPResponse response = this.rtspManager.FindResponse(setup);

                        if (response == null)
                        {
                            this.State = SimpleState.ERROR;
                            return;
                        }

                        var transport = response.FindHeader(HeaderTypes.TRANSPORT) as Transport;

                        if (transport == null)
                        {
                            this.State = SimpleState.ERROR;
                            return;
                        }

                        if (string.IsNullOrEmpty(transport.Interleaved))
                        {
                            this.State = SimpleState.ERROR;
                            return;
                        }

                        // Example: an Interleaved value of 2-3 gives RTP channel 2 and RTCP
                        // channel 3. Text that does not split into two integers leaves the track
                        // marked absent without raising ERROR.
                        string[] channels = transport.Interleaved.Split('-');

                        int intChannel;
                        int rtcpChannel;

                        if (channels.Length == 2
                            && int.TryParse(channels[0], out intChannel)
                            && int.TryParse(channels[1], out rtcpChannel))
                        {
                            // Storing the channel on the track lets
                            // GetTrackInfoByInterleaveChannel find this track when packets and
                            // keep-alives use the channel number.
                            tracker.ChannelID = (byte)intChannel;

                            this.audioRTPChannel = (byte)intChannel;
                            this.audioRTCPChannel = (byte)rtcpChannel;
                            this.audioChannelsPresent = true;
                        }
                    }
                }

                if (tracker.mediaAttribute.Media == @"video" && setupVideo)
                {
                    // Same channel proposal as for audio; video replies are handled the same way
                    // except that no setup time is logged.
                    uint interLeave = trackChannelId * 2;
                    RTSPSetup setup = this.rtspManager.CreateInterleaveSetup(tracker, interLeave);

                    this.rtspManager.Send(setup);
                    this.setupEvent.WaitOne();

                    if (this.State == SimpleState.ERROR)
                    {
                        return;
                    }

                    if (this.readSetupTransport)
                    {
                        RTSPResponse response = this.rtspManager.FindResponse(setup);

                        if (response == null)
                        {
                            this.State = SimpleState.ERROR;
                            return;
                        }

                        var transport = response.FindHeader(HeaderTypes.TRANSPORT) as Transport;

                        if (transport == null)
                        {
                            this.State = SimpleState.ERROR;
                            return;
                        }

                        if (string.IsNullOrEmpty(transport.Interleaved))
                        {
                            this.State = SimpleState.ERROR;
                            return;
                        }

                        string[] channels = transport.Interleaved.Split('-');

                        int intChannel;
                        int rtcpChannel;

                        if (channels.Length == 2
                            && int.TryParse(channels[0], out intChannel)
                            && int.TryParse(channels[1], out rtcpChannel))
                        {
                            tracker.ChannelID = (byte)intChannel;

                            this.videoRTPChannel = (byte)intChannel;
                            this.videoRTCPChannel = (byte)rtcpChannel;
                            this.videoChannelsPresent = true;
                        }
                    }
                }

                trackChannelId++;
            }
        }

        #endregion
    }

    /// <summary>
    /// Receives each log line that HandleLog forwards from the RTSP manager.
    /// </summary>
    public delegate void LogEventCallback(string Data);
}
