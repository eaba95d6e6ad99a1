/*
 * Manages one connection to a streaming device over a device session, which carries login,
 * control, heartbeat and event traffic, plus one paired session. The paired session is a media
 * session, a talk session or a firmware-upgrade session. A Start overload connects the device
 * session and sends login. vnpDeviceSession_ResponseReceived then drives each later step: a good
 * login stores the object and session IDs and connects the paired session. The CMD_MOTION_RESET
 * reply confirms the pairing, sends the media request and releases the heartbeat thread. The
 * CMD_MEDIA_REQUEST reply stores the media session ID. Background threads watch login, media
 * arrival and heartbeat replies, and resets mostly go through vnpSession_OnDisconnected. Frames,
 * events and replies reach callers through public events raised inside the session callbacks.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace SELRELIA.DRAMEREL.VNPStreamer
{
    /// <summary>
    /// The fields below are shared by the caller's thread, the session callbacks and up to four
    /// background threads: heartbeat, connection monitor, login monitor and media monitor. Which
    /// sessions exist depends on which Start overload ran.
    /// </summary>
    public class VNPClient
    {
        #region OnMJPEGFrameReceivedHandler*
        public delegate void OnMJPEGFrameReceivedHandler(byte[] frame);
        public event OnMJPEGFrameReceivedHandler OnMJPEGFrameReceived = null;
        #endregion

        #region OnVideoFrameCompletedHandler
        /// <summary>
        /// Raised once for each video frame delivered by the media session, with the raw AV header
        /// and payload. Frames that trip the buffer-backlog reset are dropped and not raised.
        /// </summary>
        public delegate void OnVideoFrameCompletedHandler(byte[] header, byte[] frame);
        public event OnVideoFrameCompletedHandler OnVideoFrameCompleted = null;
        #endregion

        #region OnAudioFrameCompletedHandler
        /// <summary>
        /// Raised once for each audio frame, unless the audio backlog check has just triggered a
        /// reset for that frame.
        /// </summary>
        public delegate void OnAudioFrameCompletedHandler(byte[] header, byte[] frame);
        public event OnAudioFrameCompletedHandler OnAudioFrameCompleted = null;
        #endregion

        #region OnEventOccurredHandler
        /// <summary>
        /// Raised for every CMD_DEVICE_EVENT reply long enough to parse, whatever the event type.
        /// For IV_RULEEVENT_HEARTBEAT the second argument carries an IVRule value rather than a
        /// port.
        /// </summary>
        public delegate void OnEventOccurredHandler(EventType evtType, int alarmPort);
        public event OnEventOccurredHandler OnEventOccurred = null;
        #endregion

        #region OnResponseHandler
        /// <summary>
        /// Raised only with a non-zero result code, for login, media request, motion reset and
        /// search control replies. Successful replies are never reported here.
        /// </summary>
        public delegate void OnResponseHandler(CommandID commandID, int recCode);
        public event OnResponseHandler OnCommandResponsed = null;
        #endregion

        #region OnFirmwareUpgradeResponse
        /// <summary>
        /// Raised for CMD_PTZ_MOVE replies that are not consumed by the temperature branch or the
        /// DOWNLOAD_ACK branch.
        /// </summary>
        public delegate void OnFirmwareUpgradeResponseHandler(UpgradeMessage message, FirmwareType firmwareType);
        public event OnFirmwareUpgradeResponseHandler OnFirmwareUpgradeResponse = null;
        #endregion

        #region OnDisconnectedHandler
        /// <summary>
        /// The modes raised from this class are: 1 from the login and media monitors and the
        /// buffer-backlog resets, 0 from a missing heartbeat, and 3 from a temperature that is not
        /// below its base. Otherwise it is whatever mode a session passed in.
        /// </summary>
        public delegate void OnDisconnectedHandler(int mode);
        public event OnDisconnectedHandler OnDisconnected = null;
        #endregion

        #region OnDownloadProgressedHandler
        /// <summary>
        /// Carries the received-byte count from a DOWNLOAD_ACK proprietary message.
        /// </summary>
        public delegate void OnDownloadProgressedHandler(int size);
        public event OnDownloadProgressedHandler OnDownloadProgressed = null;
        #endregion

        #region OnPresetListReceivedHandler
        /// <summary>
        /// The string is a run of "index:name," entries built in the CMD_PRESET GETLIST branch. For
        /// example, presets 1 "Door" and 2 "Gate" give "1:Door,2:Gate,".
        /// </summary>
        public delegate void OnPresetListReceivedHandler(string s);
        public event OnPresetListReceivedHandler OnPresetListReceived = null;
        #endregion

        #region OnFrameTimeDisplayed
        /// <summary>
        /// Raised only for MJPEG video frames, and only when OnVideoFrameCompleted has a
        /// subscriber, because the check sits inside that branch.
        /// </summary>
        public delegate void OnFrameTimeDisplayedHandler(int year, int month, int day, int hour, int minute, int second);
        public event OnFrameTimeDisplayedHandler OnFrameTimeDisplayed = null;

        /// <summary>
        /// Raised only when the reported camera temperature is below its base value.
        /// </summary>
        public delegate void OnTemperatureReceivedHandler(int temperature);
        public event OnTemperatureReceivedHandler OnTemperatureReceived = null;
        #endregion

        #region OnAreazoomPositionReceivedHandler
        /// <summary>
        /// For MOVE_POSITION replies, device mode 0 is not raised and device mode 1 is raised as
        /// mode 4. GET_POSITION replies pass the device mode through unchanged.
        /// </summary>
        public delegate void OnAreazoomPositionReceivedHandler(int mode, int x, int y, int zoom);
        public event OnAreazoomPositionReceivedHandler OnAreazoomPositionReceived = null;
        #endregion

        /// <summary>
        /// Created by every Start overload. All commands, login, heartbeats and media requests go
        /// out through this session.
        /// </summary>
        private VNPDeviceSession vnpDeviceSession = null;
        /// <summary>
        /// Created by the live and search Start overloads and left null by the firmware-upgrade
        /// overload. That null is what routes a good login to the upgrade session instead.
        /// </summary>
        private VNPMediaSession vnpMediaSession = null;
        /// <summary>
        /// Exists only between CreateTalkSession and ReleaseTalkSession.
        /// </summary>
        private VNPTalkSession vnpTalkSession = null;
        /// <summary>
        /// Created only by the five-argument Start overload. Several branches test it for null to
        /// tell upgrade mode apart from live or search mode.
        /// </summary>
        private VeldeVioSession veldeVioSession = null;

        /// <summary>
        /// The address and port are reused after login to connect the paired media, upgrade or talk
        /// session.
        /// </summary>
        private string _ipAddress;
        private string _username;
        private string _password;
        private int _devicePort;
        /// <summary>
        /// Filled from bytes 5 to 14 of a successful login reply, then sent with every later device
        /// command. Until login succeeds it is all zeros.
        /// </summary>
        private byte[] _abytObjectID = new byte[10];
        /// <summary>
        /// Filled from bytes 15 and 16 of the login reply. It is also passed to each paired
        /// session's Connect so the device can link that session to this one.
        /// </summary>
        private byte[] _abytDeviceSessionID = new byte[2];

        /// <summary>
        /// Set only by the eight-argument Start overload. Used for the time-range media request and
        /// for SearchPlay and SearchPause.
        /// </summary>
        private byte[] _abytStarttime;
        private byte[] _abytEndtime;
        private int _eventType;
        /// <summary>
        /// Chooses the media request sent after pairing. When it is 48, the time-range request is
        /// used and no media monitor is started.
        /// </summary>
        private int _mode;
        private int _profileID;
        private Thread _heartBeatThread = null;
        private Thread _monitorConnectThread = null;
        /// <summary>
        /// Starts unsignaled. It holds back the heartbeat thread's first send until the pairing
        /// reply arrives, and Stop and vnpSession_OnDisconnected set it to wake that thread.
        /// </summary>
        private AutoResetEvent _heartBeatEvent = new AutoResetEvent(false);
        /// <summary>
        /// Loop condition for every background thread. It is cleared by Stop, by
        /// vnpSession_OnDisconnected, and by the login and media monitors when they time out.
        /// </summary>
        private bool _isRunning;
        /// <summary>
        /// True means a heartbeat reply (or a mode-48 media-request reply) has been seen since
        /// MonitorConnection last cleared it. It starts true so the first 7-second window always
        /// passes.
        /// </summary>
        private bool _isDeviceDisconnected = true;
        /// <summary>
        /// Start of the current one-second window for the video rate log. Being default at first,
        /// the first frame always opens a new window.
        /// </summary>
        private DateTime _videoTime;
        private DateTime _audioTime;
        /// <summary>
        /// Start of the ten-second window for the audio backlog trim, separate from the one-second
        /// audio log window.
        /// </summary>
        private DateTime _audioTime2;
        private int _videoCount;
        private int _audioCount;
        /// <summary>
        /// Set by a successful login reply. LoginMonitorHandler reads it after its 30-second wait.
        /// </summary>
        private bool _isLogin;
        /// <summary>
        /// Set by every incoming media frame and cleared by MediaMonitorHandler at the start of
        /// each 5-second window.
        /// </summary>
        private bool _isMediaReqSuccess;
        private CodecType _curCodec;
        private Thread _loginMonitor = null;
        private Thread _mediaMonitor = null;

        /// <summary>
        /// Sum of video frame sizes in the current one-second window. It is logged and zeroed when
        /// the window rolls over.
        /// </summary>
        private int _frameSizeCount;
        private bool _videoFlag;

        /// <summary>
        /// Does no setup; sessions, threads and buffers are all created by the Start overloads.
        /// </summary>
        public VNPClient()
        {
        }

        ~VNPClient()
        {
        }

        /// <summary>
        /// Becomes true once a CMD_MEDIA_REQUEST reply in UPGRADE mode arrives. Only usable after
        /// the five-argument Start overload, because veldeVioSession is null otherwise.
        /// </summary>
        public bool IsFirmwareUpgradeSessionReady()
        {
            return this.veldeVioSession.IsReady;
        }

        public bool IsConnectedMedia
        {
            // False after Stop and in firmware-upgrade mode, since both leave vnpMediaSession
            // null.
            get { return vnpMediaSession != null && vnpMediaSession.IsConnected; }
        }

        /// <summary>
        /// Precondition: the upgrade session must be connected and IsFirmwareUpgradeSessionReady
        /// must be true, so the upgrade media request has been answered.
        /// </summary>
        public void SendFirmwareFile(FileStream fs)
        {
            this.veldeVioSession.Send(fs);
        }

        /// <summary>
        /// Live start. It resets the login and media flags, starts the heartbeat thread, creates
        /// the device and media sessions and clears the shared buffers. It then blocks the caller,
        /// retrying the device connect every 2 seconds until it succeeds or _isRunning is cleared
        /// from another thread (for example by Stop). On success it starts the login monitor and
        /// sends login; everything after that happens in the response handlers.
        /// </summary>
        public void Start(int mode,
            string ipAddress, int devicePort, int profileID,
            string username, string password)
        {
            _isLogin = false;
            _isMediaReqSuccess = false;
            _mode = mode;
            _ipAddress = ipAddress;
            _devicePort = devicePort;
            _profileID = profileID;
            _username = username;
            _password = password;
            _isRunning = true;
            // The thread starts at once but waits on _heartBeatEvent, so no heartbeat goes out
            // before the pairing reply.
            _heartBeatThread = new Thread(new ThreadStart(HandleHeartBeat));
            _heartBeatThread.IsBackground = true;
            _heartBeatThread.Start();
            vnpDeviceSession = new VNPDeviceSession();
            vnpDeviceSession.OnResponseReceived += new VNPDeviceSession.OnResponseReceivedEventHandler(vnpDeviceSession_ResponseReceived);
            vnpDeviceSession.OnDisconnected += new VNPDeviceSession.OnDisconnectedEventHandler(vnpSession_OnDisconnected);
            vnpMediaSession = new VNPMediaSession();
            vnpMediaSession.OnResponseReceived += new VNPMediaSession.OnResponseReceivedEventHandler(vnpMediaSession_ResponseReceived);
            vnpMediaSession.OnDisconnected += new VNPMediaSession.OnDisconnectedEventHandler(vnpSession_OnDisconnected);
            // Left null so that a good login connects the media session rather than an upgrade
            // session.
            veldeVioSession = null;
            // These buffers are process-wide singletons. Clearing them here drops frames left over
            // from an earlier connection.
            StreamVideoBuffer.Instance.Clear();
            StreamAudioBuffer.Instance.Clear();
            DecodedPictureBuffer.Instance.Clear();
            while (true)
            {
                // When stopped during retries, this returns quietly. No OnDisconnected is raised
                // and no login is sent.
                if (_isRunning == false)
                    return;
                vnpDeviceSession.Connect(ipAddress, devicePort);
                if (vnpDeviceSession.IsConnected == true)
                {
                    break;
                }
                Debug.WriteLine("VNP Device Session connection was failed");
                Thread.Sleep(2000);
            }
            Debug.WriteLine("VNP Device Session connection was successful");
            // Started before the login is sent so that the 30-second limit covers the whole login
            // exchange.
            _loginMonitor = new Thread(LoginMonitorHandler);
            _loginMonitor.Start();
            vnpDeviceSession.SendLogInRequest(username, password);
            
        }

        /// <summary>
        /// Search or playback start. It stores the time range and event type for the later
        /// time-range media request. Unlike the live overload, it makes a single connect attempt,
        /// clears no buffers, resets no login or media flags and starts no login monitor.
        /// </summary>
        public void Start(int mode,
            string ipAddress, int devicePort,
            byte[] abytStarttime, byte[] abytEndtime, int eventType,
            string username, string password)
        {
            _mode = mode;
            _ipAddress = ipAddress;
            _devicePort = devicePort;
            _abytStarttime = abytStarttime;
            _abytEndtime = abytEndtime;
            _eventType = eventType;
            _username = username;
            _password = password;
            _isRunning = true;
            _heartBeatThread = new Thread(new ThreadStart(HandleHeartBeat));
            _heartBeatThread.IsBackground = true;
            _heartBeatThread.Start();
            vnpDeviceSession = new VNPDeviceSession();
            vnpDeviceSession.OnResponseReceived += new VNPDeviceSession.OnResponseReceivedEventHandler(vnpDeviceSession_ResponseReceived);
            vnpDeviceSession.OnDisconnected += new VNPDeviceSession.OnDisconnectedEventHandler(vnpSession_OnDisconnected);
            vnpMediaSession = new VNPMediaSession();
            vnpMediaSession.OnResponseReceived += new VNPMediaSession.OnResponseReceivedEventHandler(vnpMediaSession_ResponseReceived);
            vnpMediaSession.OnDisconnected += new VNPMediaSession.OnDisconnectedEventHandler(vnpSession_OnDisconnected);
            veldeVioSession = null;
            // On a failed connect it only logs and returns, raising no event, so the caller must
            // check by other means.
            vnpDeviceSession.Connect(ipAddress, devicePort);
            if (vnpDeviceSession.IsConnected == false)
            {
                Debug.WriteLine("VNP Device Session connection was failed {0}", (MediaRequestMode)mode);
                return;
            }
            Debug.WriteLine("VNP Device Session connection was successful {0}", (MediaRequestMode)mode);
            vnpDeviceSession.SendLogInRequest(username, password);

        }

        /// <summary>
        /// Firmware-upgrade start. It creates an upgrade session instead of a media session, so a
        /// good login connects that session and MonitorConnection is never started. Like the search
        /// overload, it makes a single connect attempt with no login monitor.
        /// </summary>
        public void Start(int mode, string ipAddress, int devicePort,
             string username, string password)
        {
            _mode = mode;
            _ipAddress = ipAddress;
            _devicePort = devicePort;
            _username = username;
            _password = password;
            _isRunning = true;
            _heartBeatThread = new Thread(new ThreadStart(HandleHeartBeat));
            _heartBeatThread.IsBackground = true;
            _heartBeatThread.Start();
            vnpDeviceSession = new VNPDeviceSession();
            vnpDeviceSession.OnResponseReceived += new VNPDeviceSession.OnResponseReceivedEventHandler(vnpDeviceSession_ResponseReceived);
            vnpDeviceSession.OnDisconnected += new VNPDeviceSession.OnDisconnectedEventHandler(vnpSession_OnDisconnected);
            vnpMediaSession = null;
            veldeVioSession = new VeldeVioSession();

            vnpDeviceSession.Connect(ipAddress, devicePort);
            if (vnpDeviceSession.IsConnected == false)
            {
                Debug.WriteLine("VNP Device Session connection was failed {0}", (MediaRequestMode)mode);
                return;
            }
            Debug.WriteLine("VNP Device Session connection was successful {0}", (MediaRequestMode)mode);
            vnpDeviceSession.SendLogInRequest(username, password);
        }


        private void veldeVioSession_OnDownloadProgressed(int size)
        {
            if (OnDownloadProgressed != null)
            {
                OnDownloadProgressed(size);
            }

        }

        /// <summary>
        /// Waits 30 seconds once. If login has not succeeded by then, it clears _isRunning and
        /// raises OnDisconnected(1) directly, without going through vnpSession_OnDisconnected, so
        /// the heartbeat thread is not joined on this path.
        /// </summary>
        private void LoginMonitorHandler()
        {
            while (_isRunning)
            {
                if (!_isLogin)
                {
                    Debug.WriteLine("LoginMonitor started...");
                    Thread.Sleep(30000);
                    if (_isLogin)
                        break;
                    Debug.WriteLine("Login Failed! disconnecting...");
                    _isRunning = false;
                    if (OnDisconnected != null)
                    {
                        Debug.WriteLine("Disconnecting... Re-connect...");
                        OnDisconnected(1);
                    }
                }
            }//while-
        }//end function

        /// <summary>
        /// Sends the close on the device session, using the media session ID taken from the last
        /// CMD_MEDIA_REQUEST reply. It needs a media session and a completed login.
        /// </summary>
        public void MediaStop()
        {
            vnpDeviceSession.SendMediaClose(_abytObjectID, _abytDeviceSessionID, vnpMediaSession.MediaSessionID);
        }

        /// <summary>
        /// Resends the media request on the existing pair with the new mode and profile. Its reply
        /// goes through the CMD_MEDIA_REQUEST case, which clears all shared buffers before anything
        /// else.
        /// </summary>
        public void ChangeProfile(int mode, int profileID)
        {
            this._mode = mode;
            this._profileID = profileID;
            vnpDeviceSession.SendMediaRequest(_mode, vnpMediaSession.GetSessionPairID(),
                    _abytObjectID, _abytDeviceSessionID, _profileID);
        }

        /// <summary>
        /// Must follow a successful login, because it pairs with the device session ID taken from
        /// the login reply. The device confirms the pair with a CMD_MOTION_RESET reply, which then
        /// sends MediaRequest(4, ...) for this session.
        /// </summary>
        public void CreateTalkSession()
        {
            vnpTalkSession = new VNPTalkSession();
            vnpTalkSession.Connect(_ipAddress, _devicePort, _abytDeviceSessionID);
            if (vnpTalkSession.IsConnected == false)
            {
                Debug.WriteLine("VNP Talk Session connection was failed");
                return;
            }
            Debug.WriteLine("VNP Talk Session connection was successful");
        }

        /// <summary>
        /// Requires an earlier CreateTalkSession; afterwards the field is null again.
        /// </summary>
        public void ReleaseTalkSession()
        {
            vnpTalkSession.Close();
            vnpTalkSession = null;
        }

        /// <summary>
        /// Requires a connected talk session from CreateTalkSession.
        /// </summary>
        public void SendTalkPacket(byte[] talkPacket)
        {
            Debug.WriteLine("Captured Audio {0} : {1}", DateTime.Now.Ticks, talkPacket.Length);
            vnpTalkSession.Send(talkPacket);
        }

        /// <summary>
        /// Clears _isRunning so every background loop ends at its next check. It sets the event so
        /// a heartbeat thread still waiting for pairing wakes and exits. It then closes and drops
        /// the device and media sessions. Unlike vnpSession_OnDisconnected, it neither joins the
        /// heartbeat thread nor raises OnDisconnected.
        /// </summary>
        public void Stop()
        {
            Debug.WriteLine("********STOP PLAY***********");
            _isRunning = false;
            _heartBeatEvent.Set();

            #region close(disconnect)sockets
            if (vnpDeviceSession != null)
            {
                vnpDeviceSession.Close();
                vnpDeviceSession = null;
            }
            if (vnpMediaSession != null)
            {
                vnpMediaSession.Close();
                vnpMediaSession = null;
            }
            #endregion
       
            // Dropping the reference lets the null check in the login branch start a fresh
            // MonitorConnection thread after the next login.
            _monitorConnectThread = null;
            
            // Clear errors are only logged, so Stop always returns normally once the sockets are
            // closed.
            try
            {
                StreamVideoBuffer.Instance.Clear();
                StreamAudioBuffer.Instance.Clear();
                DecodedPictureBuffer.Instance.Clear();
            }
            catch (Exception ex)
            {
                Debug.WriteLine("***Stream Buffers Clear Error... exception : " + ex.Message);
            }
        }

        /// <summary>
        /// Reads the 16-bit result code at bytes 38 and 39 in the platform's byte order, which is
        /// little-endian on x86 and x64. For example, bytes 0x01 0x00 give 1. Every caller first
        /// checks HasBytes(abytData, 38, 2).
        /// </summary>
        private int GetResponseCode(byte[] abytData)
        {
            byte[] abytResCode = new byte[2];
            Buffer.BlockCopy(abytData, 38,
                abytResCode, 0, abytResCode.Length);
            return BitConverter.ToInt16(abytResCode, 0);
        }

        /// <summary>
        /// Reads a 32-bit session ID at offset 96 of the media-request payload, after the VNP
        /// header has been stripped.
        /// </summary>
        private int GetMediaSessionID(byte[] abytData)
        {
            return BitConverter.ToInt32(abytData, 96);
        }

        /// <summary>
        /// Byte 1 of the media-request payload tells whether the reply belongs to a talk, upgrade
        /// or other media request.
        /// </summary>
        private MediaRequestMode GetMediaResponseMode(byte[] abytData)
        {
            return (MediaRequestMode)abytData[1];
        }

        /// <summary>
        /// True when the range [offset, offset + count) lies inside the array; a null array gives
        /// false. It compares Length - offset with count so that offset + count cannot overflow.
        /// Example: length 40, offset 38, count 2 gives 2 &gt;= 2, which is true; length 39 gives
        /// false.
        /// </summary>
        private static bool HasBytes(byte[] abytData, int offset, int count)
        {
            return abytData != null && offset >= 0 && count >= 0
                && offset <= abytData.Length && abytData.Length - offset >= count;
        }

        /// <summary>
        /// Per-frame handler for the media session. Each frame first marks media as flowing for
        /// MediaMonitorHandler. Video and audio then each keep one-second rate logs and backlog
        /// checks, and a backlog over its limit resets the connection through
        /// vnpSession_OnDisconnected(1) and drops the current frame. Surviving frames are passed to
        /// OnVideoFrameCompleted or OnAudioFrameCompleted.
        /// </summary>
        private void vnpMediaSession_ResponseReceived(MediaType mediaType, byte[] abytAVHeader, byte[] abytFrame)
        {
            if(_isMediaReqSuccess == false)
                _isMediaReqSuccess = true;
            if (mediaType == MediaType.MEDIA_VIDEO)
            {
                _frameSizeCount += MediaVideoHeader.GetFrameSize(abytAVHeader);
                // 10,000,000 ticks of 100 ns is one second. The window rolls over on the first
                // frame more than a second after the last rollover.
                if (DateTime.Now.Ticks - _videoTime.Ticks > 10000000L)
                {
                    Debug.WriteLine("Total Frame Size for 1 sec : {0}", _frameSizeCount);
                    _frameSizeCount = 0;
                    // The video backlog is checked only once per second, at window rollover,
                    // against a limit of 3000 buffered items.
                    if (StreamVideoBuffer.Instance.GetCount() >= 3000)
                    {
                        Debug.WriteLine("Video Buffer is abnormally increasing...RESET! (VideoBuffer Instance Getcount >= 30) : " + StreamVideoBuffer.Instance.GetCount());
                        vnpSession_OnDisconnected(1);
                        return;
                    }
                    _videoTime = DateTime.Now;
                    Debug.WriteLine(MediaVideoHeader.ToString(abytAVHeader));
                    Debug.WriteLine("[TID-{0}] Video Frames {1} per 1 second, Video Buffer Count = {2}",
                        Thread.CurrentThread.ManagedThreadId,
                        _videoCount, StreamVideoBuffer.Instance.GetCount());
                    // Reset to 1, not 0, because the current frame is the first one of the new
                    // window.
                    _videoCount = 1;
                }
                else
                {
                    _videoCount++;
                }
                if (OnVideoFrameCompleted != null)
                {
                    // The frame time is raised after the video event and only for MJPEG frames.
                    // Other codecs never produce OnFrameTimeDisplayed.
                    CodecType codecType = MediaVideoHeader.GetCodecType(abytAVHeader);
                    OnVideoFrameCompleted(abytAVHeader, abytFrame);
                    if (codecType == CodecType.MJPEG)
                    {
                        int year, month, day;
                        int hour, minute, second;
                        MediaVideoHeader.GetFrameTime(abytAVHeader, out year, out month, out day, out hour, out minute, out second);
                        if (OnFrameTimeDisplayed != null)
                        {
                            OnFrameTimeDisplayed(year, month, day, hour, minute, second);
                        }

                    }
                }
            }
            else if (mediaType == MediaType.MEDIA_AUDIO)
            {
                // Unlike video, the audio backlog is checked on every frame, with a limit of 80.
                if (StreamAudioBuffer.Instance.GetCount() >= 80)
                {
                    Debug.WriteLine("Audio Buffer is abnormally increasing...RESET!");
                    vnpSession_OnDisconnected(1);
                    return;
                }
                // 100,000,000 ticks is ten seconds. Once per ten seconds, a backlog of 5 or more
                // audio frames is discarded whole.
                if (DateTime.Now.Ticks - _audioTime2.Ticks > 100000000L)
                {
                    _audioTime2 = DateTime.Now;
                    Debug.WriteLine("Check Audio Buffer");
                    if (StreamAudioBuffer.Instance.GetCount() >= 5)
                    {
                        StreamAudioBuffer.Instance.Clear();
                    }
                }
                if (DateTime.Now.Ticks - _audioTime.Ticks > 10000000L)
                {
                    _audioTime = DateTime.Now;
                    Debug.WriteLine(MediaAudioHeader.ToString(abytAVHeader));
                    Debug.WriteLine("[TID-{0}] Audio Frames {1} per 1 second, Audio Buffer Count = {2}",
                        Thread.CurrentThread.ManagedThreadId,
                        _audioCount, StreamAudioBuffer.Instance.GetCount());
                    _audioCount = 1;
                }
                else
                {
                    _audioCount++;
                }
                if (OnAudioFrameCompleted != null)
                {
                    OnAudioFrameCompleted(abytAVHeader, abytFrame);
                }
            }
            else
            {
                // Frames of any other media type are logged and dropped without raising an event.
                Debug.WriteLine("Invalid MediaType = {0} HeaderSize = {1}",
                    mediaType, abytAVHeader.Length);
                Debug.WriteLine("---");

            }

        }

        /// <summary>
        /// Common teardown for session disconnect events and internal resets (buffer backlog,
        /// missing heartbeat, temperature). It clears _isRunning and unhooks the media callbacks.
        /// It then claims and joins the heartbeat thread and finally raises OnDisconnected with the
        /// given mode. The device session is not closed here.
        /// </summary>
        private void vnpSession_OnDisconnected(int mode)
        {
            Debug.WriteLine("********vnpSession_OnDisconnected : " + mode);
            _isRunning = false;
            if (vnpMediaSession != null)
            {
                // Removing with a new delegate instance works because delegates compare equal by
                // target and method.
                vnpMediaSession.OnResponseReceived -= new VNPMediaSession.OnResponseReceivedEventHandler(vnpMediaSession_ResponseReceived);
                vnpMediaSession.OnDisconnected -= new VNPMediaSession.OnDisconnectedEventHandler(vnpSession_OnDisconnected);
            }
            try
            {
                // The atomic swap lets only the first concurrent caller go on. Any later caller
                // finds null and returns before raising OnDisconnected, so callers see one
                // disconnect for each run.
                Thread heartBeatThread = Interlocked.Exchange(ref _heartBeatThread, null);
                if (heartBeatThread == null)
                    return;
                // Setting the event wakes a heartbeat thread that is still waiting for pairing.
                // Otherwise the thread ends after its current 5-second sleep, so Join can wait up
                // to about 5 seconds.
                _heartBeatEvent.Set();
                heartBeatThread.Join();
                // HandleHeartBeat sets the event as it exits, and this Reset clears that signal.
                // The event is left unsignaled, so the next Start's heartbeat thread again waits
                // for pairing.
                _heartBeatEvent.Reset();
            }
            catch (Exception ex)
            {
                Debug.WriteLine("********HeartbeatEvent Err:"+ex.StackTrace);
            }
            Debug.WriteLine("HEARTBEAT Thread was terminated.");
            if (OnDisconnected != null)
            {
                OnDisconnected(mode);
            }
            else
            {
                Debug.WriteLine("***OnDisconnect Handler call failed!!! mode : {0} ***", mode);
            }
        }

        /// <summary>
        /// Checks media flow in 5-second windows. A window that starts with the flag set clears it
        /// and sleeps. A window that starts with it clear sleeps 5 seconds; if frames arrived in
        /// that time the monitor ends, otherwise it clears _isRunning and raises OnDisconnected(1)
        /// directly. It is started only after a live (non-48) media pair is confirmed.
        /// </summary>
        private void MediaMonitorHandler()
        {
            while (_isRunning)
            {
                if (_isMediaReqSuccess == false)
                {
                    Thread.Sleep(5000);
                    if (_isMediaReqSuccess == true)
                        break;
                    Debug.WriteLine("No media respond! disconnecting...");
                    _isRunning = false;
                    if (OnDisconnected != null)
                    {
                        Debug.WriteLine("Disconnecting... Re-connect...");
                        OnDisconnected(1);
                    }
                }
                else
                {
                    Debug.WriteLine("Media Monitor - media OK.");
                    _isMediaReqSuccess = false;
                    Thread.Sleep(5000);
                }
            }//while-
        }//end function

        /// <summary>
        /// Dispatches device-session replies on the command byte at offset 20, which is why at
        /// least 21 bytes are required. Every case checks with HasBytes before reading further
        /// fields and simply stops when the reply is too short. Several cases read the result code
        /// at offset 38 and report only failures through OnCommandResponsed.
        /// </summary>
        private void vnpDeviceSession_ResponseReceived(byte[] abytData)
        {
            if (!HasBytes(abytData, 0, 21))
            {
                Debug.WriteLine("VNP Device Session response too short : {0} bytes", abytData == null ? 0 : abytData.Length);
                return;
            }
            CommandID commandID = (CommandID)abytData[20] ;
            switch (commandID)
            {
                // Login reply. A failure is reported and nothing else happens. On success, the
                // object and session IDs are stored for all later commands and the paired session
                // for this Start overload is connected. The device confirms that pairing later in
                // the CMD_MOTION_RESET case.
                case CommandID.CMD_LOGIN:
                    {
                        if (!HasBytes(abytData, 38, 2))
                            break;
                        int resCode = GetResponseCode(abytData);
                        Debug.WriteLine("VNP Device Session CMD_LOGIN : ResCode({0:x})", resCode);
                        if (resCode != 0)
                        {
                            if (OnCommandResponsed != null)
                            {
                                OnCommandResponsed(CommandID.CMD_LOGIN, resCode);
                            }
                            break;
                        }
                        if (resCode == 0)
                        {
                            // Only the reference is dropped; the monitor thread finds _isLogin set
                            // when its 30-second sleep ends.
                            _loginMonitor = null;
                            _isLogin = true;
                            Buffer.BlockCopy(abytData, 5, _abytObjectID, 0, _abytObjectID.Length);
                            Buffer.BlockCopy(abytData, 15, _abytDeviceSessionID, 0, _abytDeviceSessionID.Length);

                            if (vnpMediaSession != null)
                            {
                                // Pairs the media connection with this device session through the
                                // session ID just copied from the reply.
                                vnpMediaSession.Connect(_ipAddress, _devicePort, _abytDeviceSessionID);
                                if (vnpMediaSession.IsConnected == false)
                                {
                                    Debug.WriteLine("VNP Media Session connection was failed");
                                    break;
                                }
                                Debug.WriteLine("VNP Media Session connection was successful");
                            }
                            else if (veldeVioSession != null)
                            {
                                veldeVioSession.Connect(_ipAddress, _devicePort, _abytDeviceSessionID);
                                if (veldeVioSession.IsConnected == false)
                                {
                                    Debug.WriteLine("VNP Firmware Upgrade Session connection was failed");
                                    break;
                                }
                                Debug.WriteLine("VNP Firmware Upgrade Session connection was successful");
                            }
                        }

                        // Reached only when the paired connect did not fail, and never in upgrade
                        // mode. The null check keeps one liveness monitor per run until Stop drops
                        // the reference.
                        if (_monitorConnectThread == null && veldeVioSession == null)
                        {
                            _monitorConnectThread = new Thread(new ThreadStart(MonitorConnection));
                            _monitorConnectThread.IsBackground = true;
                            _monitorConnectThread.Start();
                            Debug.WriteLine("monitorConnectThread started", resCode);
                        }
                        break;
                    }
                // Media request reply. All shared buffers are cleared first, even when the reply
                // then turns out short or failed, so frames from an earlier request are always
                // dropped. On success, the payload after the header is copied, and its mode byte
                // routes the new media session ID to the talk, upgrade or media session.
                case CommandID.CMD_MEDIA_REQUEST:
                    {
                        Debug.WriteLine("VNP All Buffers are cleared!");
                        StreamVideoBuffer.Instance.Clear();
                        StreamAudioBuffer.Instance.Clear();
                        DecodedPictureBuffer.Instance.Clear();
                        if (!HasBytes(abytData, 38, 2))
                            break;
                        int resCode = GetResponseCode(abytData);
                        Debug.WriteLine("VNP Device Session CMD_MEDIA_REQUEST(mode = {0}) : ResCode({1:x})", this._mode, resCode);
                        if (resCode != 0)
                        {
                            if (OnCommandResponsed != null)
                            {
                                OnCommandResponsed(CommandID.CMD_MEDIA_REQUEST, resCode);
                            }
                            break;
                        }

                        if (!HasBytes(abytData, VNPHeader.GetSize(), VNPMediaRequest.GetSize()))
                            break;
                        byte[] _abytDataTemp = new byte[VNPMediaRequest.GetSize()];
                        Buffer.BlockCopy(abytData, VNPHeader.GetSize(),
                            _abytDataTemp, 0, _abytDataTemp.Length);
                        if (GetMediaResponseMode(_abytDataTemp) == MediaRequestMode.TALK)
                        {
                            vnpTalkSession.MediaSessionID = GetMediaSessionID(_abytDataTemp);
                        }
                        else if (GetMediaResponseMode(_abytDataTemp) == MediaRequestMode.UPGRADE)
                        {
                            veldeVioSession.MediaSessionID = GetMediaSessionID(_abytDataTemp);
                            // Setting IsReady is what makes IsFirmwareUpgradeSessionReady return
                            // true, permitting SendFirmwareFile.
                            veldeVioSession.IsReady = true;
                        }
                        else
                        {
                            vnpMediaSession.MediaSessionID = GetMediaSessionID(_abytDataTemp);
                        }

                        //download end packet was sent
                        if(_mode == 48)
                        {
                            // Counts as a liveness sign for MonitorConnection, then starts
                            // playback from the stored start time using the media session ID set
                            // just above.
                            _isDeviceDisconnected = true;
                            SearchPlay();
                        }

                        break;
                    }
                // Pair confirmation: after a success code, byte 36 is matched against the low byte
                // of each existing session's pair ID. The matching session gets its media request:
                // time-range for mode 48, live plus a new media monitor for other modes, the
                // upgrade request, or mode 4 for talk. The heartbeat event is then set.
                case CommandID.CMD_MOTION_RESET:
                    {
                        if (!HasBytes(abytData, 38, 2))
                            break;
                        int resCode = GetResponseCode(abytData);
                        if (resCode != 0)
                        {
                            if (OnCommandResponsed != null)
                            {
                                OnCommandResponsed(CommandID.CMD_MOTION_RESET, resCode);
                            }
                            break;
                        }

                        // Byte 36 is always present here, because the HasBytes check for bytes 38
                        // and 39 above has already passed.
                        if (vnpMediaSession != null &&
                            abytData[36] == (byte)vnpMediaSession.GetSessionPairID())
                        {
                            Debug.WriteLine("VNP Media Session CMD_PAIR_CONN : ResCode({0:x})", resCode);
                            if (_mode == 48)
                            {
                                MediaRequest(_mode, vnpMediaSession.GetSessionPairID(),
                                    _abytStarttime, _abytEndtime, _eventType);
                            }
                            else
                            {
                                MediaRequest(_mode, vnpMediaSession.GetSessionPairID());
                                Debug.WriteLine("MediaMonitor Started");
                                // A new media monitor thread is started each time a live media
                                // pair is confirmed.
                                _mediaMonitor = new Thread(MediaMonitorHandler);
                                _mediaMonitor.Start();
                            }
                        }

                        if (veldeVioSession != null &&
                            abytData[36] == (byte)veldeVioSession.GetSessionPairID())
                        {
                            Debug.WriteLine("VNP FirmwareUpgrade Session CMD_PAIR_CONN : ResCode({0:x})", resCode);
                            MediaRequest(_mode, veldeVioSession.GetSessionPairID());
                        }

                        if (vnpTalkSession != null &&
                            abytData[36] == (byte)vnpTalkSession.GetSessionPairID())
                        {
                            Debug.WriteLine("VNP TALK Session CMD_PAIR_CONN : ResCode({0:x})", resCode);
                            MediaRequest(4, vnpTalkSession.GetSessionPairID());
                        }

                        // Set on every successful reply, even when byte 36 matched no session. The
                        // first set releases the heartbeat thread from its initial wait.
                        _heartBeatEvent.Set();
                        break;
                    }
                // Search control reply: a failure is reported, and a success is only logged along
                // with its subcommand.
                case CommandID.CMD_SEARCH_CONTROL:
                    {
                        if (!HasBytes(abytData, 38, 2))
                            break;
                        int resCode = GetResponseCode(abytData);
                        if (resCode != 0)
                        {
                            if (OnCommandResponsed != null)
                            {
                                OnCommandResponsed(CommandID.CMD_SEARCH_CONTROL, resCode);
                            }
                            break;
                        }

                        if (!HasBytes(abytData, VNPHeader.GetSize(), VNPSearchControl.GetSize()))
                            break;
                        byte[] _abytDataTemp = new byte[VNPSearchControl.GetSize()];
                        Buffer.BlockCopy(abytData, VNPHeader.GetSize(),
                            _abytDataTemp, 0, _abytDataTemp.Length);
                        Debug.WriteLine("VNP Device Session CMD_SEARCH_CONTROL({0}) : ResCode({1:x})", (SearchControlCommandID)_abytDataTemp[0], resCode);
                        break;
                    }
                // Any heartbeat reply, whatever its result code, marks the device alive for the
                // next MonitorConnection check.
                case CommandID.CMD_HEARTBEAT:
                    {
                        if (!HasBytes(abytData, 38, 2))
                            break;
                        int resCode = GetResponseCode(abytData);
                        Debug.WriteLine("VNP Device Session CMD_HEARTBEAT(LIVE) : ResCode({0:x})", resCode);
                        _isDeviceDisconnected = true;
                        break;
                    }
                // The event type and alarm port are read from the payload after the header. The
                // branches below only change what is logged, and OnEventOccurred is raised for
                // every type.
                case CommandID.CMD_DEVICE_EVENT:
                    {
                        Debug.WriteLine("VNP Device Session CMD_DEVICE_EVENT(LIVE)) DataSize={0}", abytData.Length);
                        if (!HasBytes(abytData, VNPHeader.GetSize(), VNPDeviceEvent.GetSize()))
                            break;
                        byte[] _abytDataTemp = new byte[VNPDeviceEvent.GetSize()];
                        Buffer.BlockCopy(abytData, VNPHeader.GetSize(),
                            _abytDataTemp, 0, _abytDataTemp.Length);
                        ushort evtType = VNPDeviceEvent.GetEventType(_abytDataTemp);
                        int alarmPort = VNPDeviceEvent.GetAlarmPort(_abytDataTemp);
                        Debug.WriteLine("****EVTTYPE : {0}, PORT : {1}", (EventType)evtType, alarmPort);
                        if(evtType == (ushort)EventType.MOTION_DETECTION_START
                            || evtType == (ushort)EventType.MOTION_DETECTION_END
                            || evtType == (ushort)EventType.IV_RULEEVENT_START
                            )
                        {
                            Debug.WriteLine("VNP Device Session CMD_DEVICE_EVENT(LIVE)) EVTTYPE[{0}] PORT[{1}]", (EventType)evtType, alarmPort);
                        }
                        else if(evtType == (ushort)EventType.IV_RULEEVENT_HEARTBEAT)
                        {
                            Debug.WriteLine("VNP Device Session CMD_DEVICE_EVENT(LIVE)) EVTTYPE[{0}] IV-RULE[{1}]", (EventType)evtType, (IVRule)alarmPort);
                        }
                        else if(evtType == (ushort)EventType.DEVICE_DISCONNECTED)
                        {
                            Debug.WriteLine("VNP Device Session CMD_DEVICE_EVENT(LIVE)) EVTTYPE[{0}]]", (EventType)evtType);
                        }
                        else if (evtType == (ushort)EventType.DEVICE_CONNECTED)
                        {
                            Debug.WriteLine("VNP Device Session CMD_DEVICE_EVENT(LIVE)) EVTTYPE[{0}]]", (EventType)evtType);
                        }
                        if (OnEventOccurred != null)
                        {
                            OnEventOccurred((EventType)evtType, alarmPort);
                        }
                        break;
                    }
                // Preset reply: the subcommand is at byte 21. Only GETLIST is parsed; other
                // subcommands are just logged.
                case CommandID.CMD_PRESET:
                    {
                        if (!HasBytes(abytData, 21, 1))
                            break;
                        PresetCommand presetCommand = (PresetCommand)abytData[21];
                        Debug.WriteLine("VNP Device Session CMD_PRESET CMD={0}", presetCommand);
                        if (presetCommand == PresetCommand.GETLIST)
                        {
                            // Entries start 11 bytes past the header and repeat every
                            // VNPPresetUnit.GetSize() bytes, with at most 20 read. In each entry,
                            // byte +10 is the index, written in decimal, and bytes +11 to +26 are
                            // a UTF-8 name with NUL padding trimmed from both ends. Parsing stops
                            // at the first entry that does not fit, so a short reply still raises
                            // the event, possibly with an empty string.
                            int index = VNPHeader.GetSize() + 11;
                            StringBuilder sb = new StringBuilder();
                            for (int i = 0; i < 20; i++)
                            {
                                if (!HasBytes(abytData, index + 10, 17))
                                    break;
                                sb.Append(abytData[index + 10]);
                                sb.Append(":");
                                string s = Encoding.UTF8.GetString(abytData, index + 11, 16).Trim('\0');
                                sb.Append(s);
                                sb.Append(",");
                                index += VNPPresetUnit.GetSize();
                            }
                            Debug.WriteLine("PRESET LIST ==> "+sb.ToString());
                            if (OnPresetListReceived != null)
                            {
                                OnPresetListReceived(sb.ToString());
                            }
                        }
                        break;
                    }
                // PTZ replies are only logged.
                case CommandID.CMD_PTZ:
                    {
                        if (!HasBytes(abytData, 21, 1))
                            break;
                        PTZCommand ptzCommand = (PTZCommand)abytData[21];
                        Debug.WriteLine("VNP Device Session CMD_PTZ CMD={0}", ptzCommand);
                        break;
                    }
                // Proprietary message reply. Outside upgrade mode the full VNPProprietaryMsg
                // payload is read; in upgrade mode only 6 bytes are read. The second value is a
                // plain integer typed as FirmwareType. A temperature message ends handling in its
                // own branch, a DOWNLOAD_ACK reports progress, and anything else goes to
                // OnFirmwareUpgradeResponse.
                case CommandID.CMD_PTZ_MOVE:
                    {
                        byte[] _abytDataTemp;
                        if (veldeVioSession == null)
                        {
                            _abytDataTemp = new byte[VNPProprietaryMsg.GetSize()];
                        }
                        else
                        {
                            _abytDataTemp = new byte[6];
                        }
                        if (!HasBytes(abytData, VNPHeader.GetSize(), _abytDataTemp.Length))
                            break;
                        Buffer.BlockCopy(abytData, VNPHeader.GetSize(),
                            _abytDataTemp, 0, _abytDataTemp.Length);
                        UpgradeMessage upgradeMessage = VNPProprietaryMsg.GetMessageID(_abytDataTemp);
                        FirmwareType firmwareType = VNPProprietaryMsg.GetMessage(_abytDataTemp);

                        if (veldeVioSession == null)
                        {
                            FirmwareType baseTemperature = VNPProprietaryMsg.GetMessage2(_abytDataTemp);
                            // Example: current 5 and base 10 raise OnTemperatureReceived(5).
                            // Current 10 or 12 with base 10 reset the connection with mode 3. A
                            // low temperature with no subscriber falls through to the break that
                            // follows.
                            if (upgradeMessage == UpgradeMessage.CAMERA_TEMPERATURE)
                            {
                                Debug.WriteLine("Current Temperature : [{0}], Base Temp. : [{1}]",(int)firmwareType,(int)baseTemperature);
                                if (((int)firmwareType) < (int)baseTemperature)
                                {
                                    Debug.WriteLine("LOW TEMP");
                                    if (OnTemperatureReceived != null)
                                    {
                                        OnTemperatureReceived((int)firmwareType);
                                        break;
                                    }
                                }
                                else
                                {
                                    vnpSession_OnDisconnected(3);
                                }
                                break;
                            }
                        }

                        if (upgradeMessage == UpgradeMessage.DOWNLOAD_ACK)
                        {
                            Debug.WriteLine("Read Acks from Edge..ReceivedBytes[{0}]", (int)firmwareType);
                            if (OnDownloadProgressed != null)
                            {
                                OnDownloadProgressed((int)firmwareType);
                            }
                            break;
                        }

                        Debug.WriteLine("UpgradeMessage = {0} FirmwareType = {1}", upgradeMessage, firmwareType);
                        if (OnFirmwareUpgradeResponse != null)
                        {
                            OnFirmwareUpgradeResponse(upgradeMessage, firmwareType);
                        }

                        break;
                    }
                // Logout replies need no handling.
                case CommandID.CMD_LOGOUT:
                    {
                        break;
                    }
                // Area-zoom reply: the subcommand is at byte 21. Both parsed subcommands read four
                // 32-bit integers (mode, x, y, zoom) starting 10 bytes past the header, which need
                // 16 bytes.
                case CommandID.CMD_AREA_ZOOM:
                    {
                        if (!HasBytes(abytData, 21, 1))
                            break;
                        AreazoomCommand cmd = (AreazoomCommand)abytData[21];
                        Debug.WriteLine("VNP Device Session CMD_AREA_ZOOM CMD={0}", cmd);
                        if (cmd == AreazoomCommand.GET_POSITION)
                        {
                            #region getpos
                            int index = VNPHeader.GetSize() + 10;
                            if (!HasBytes(abytData, index, 16))
                                break;
                            int mode = BitConverter.ToInt32(abytData, index);
                            int x = BitConverter.ToInt32(abytData, index + 4);
                            int y = BitConverter.ToInt32(abytData, index + 8);
                            int zoom = BitConverter.ToInt32(abytData, index + 12);
                            Debug.WriteLine("mode x y z -> {0}, {1:X}, {2:X}, {3:X}",
                                mode,x,y,zoom);
                            if (OnAreazoomPositionReceived != null)
                            {
                                OnAreazoomPositionReceived(mode, x, y, zoom);
                                break;
                            }
                            #endregion
                            break;
                        }
                        else if (cmd == AreazoomCommand.MOVE_POSITION)
                        {
                            int index = VNPHeader.GetSize() + 10;
                            if (!HasBytes(abytData, index, 16))
                                break;
                            int mode = BitConverter.ToInt32(abytData, index);
                            int x = BitConverter.ToInt32(abytData, index + 4);
                            int y = BitConverter.ToInt32(abytData, index + 8);
                            int zoom = BitConverter.ToInt32(abytData, index + 12);
                            Debug.WriteLine("mode x y z -> {0}, {1:X}, {2:X}, {3:X}", mode, x, y, zoom);
                            // For MOVE_POSITION, device mode 0 is dropped and device mode 1 is
                            // reported to subscribers as mode 4.
                            if (mode == 0)
                            {
                                break;
                            }
                            else if (mode == 1)
                            {
                                if (OnAreazoomPositionReceived != null)
                                {
                                    OnAreazoomPositionReceived(4, x, y, zoom);
                                    break;
                                }
                            }
                            else
                            {
                                if (OnAreazoomPositionReceived != null)
                                {
                                    OnAreazoomPositionReceived(mode, x, y, zoom);
                                    break;
                                }
                            }
                        }

                        break;
                    }
                // Unlisted command IDs are logged and ignored.
                default:
                    {
                        Debug.WriteLine("Unknown Response for CommandID[{0}]", commandID);
                        break;
                    }
            }//switch-

        }

        /// <summary>
        /// Uses the object and session IDs stored at login and the current _profileID, so it only
        /// works after a successful login.
        /// </summary>
        public void MediaRequest(int mode, int connPairID)
        {
            vnpDeviceSession.SendMediaRequest(mode, connPairID,
                _abytObjectID, _abytDeviceSessionID, _profileID);
        }

        /// <summary>
        /// Time-range variant used for mode 48. It also sends the stored profile ID.
        /// </summary>
        public void MediaRequest(int mode, int connPairID,
            byte[] abytStarttime, byte[] abytEndtime, int eventType)
        {
            vnpDeviceSession.SendMediaRequest(mode, connPairID,
                _abytObjectID, _abytDeviceSessionID, _profileID,abytStarttime,abytEndtime,eventType);
        }

        /// <summary>
        /// Needs the media session ID set by a media-request reply, and the start time stored by
        /// the eight-argument Start.
        /// </summary>
        public void SearchPlay()
        {
            vnpDeviceSession.SendMediaSearchPlay(vnpMediaSession.MediaSessionID, _abytObjectID, _abytDeviceSessionID, this._abytStarttime);
        }

        /// <summary>
        /// Pauses with the same arguments SearchPlay sends, including the stored start time.
        /// </summary>
        public void SearchPause()
        {
            vnpDeviceSession.SendMediaSearchPause(vnpMediaSession.MediaSessionID, _abytObjectID, _abytDeviceSessionID, this._abytStarttime);
        }

        /// <summary>
        /// Liveness check in 7-second windows. If the flag is set, it is cleared and the loop
        /// sleeps. If it is still clear at the next pass, no heartbeat reply came in the last 7
        /// seconds, and the connection is torn down with mode 0. With heartbeats every 5 seconds,
        /// each window should normally contain at least one reply.
        /// </summary>
        private void MonitorConnection()
        {
            while (_isRunning)
            {
                if (!_isDeviceDisconnected)
                {
                    Debug.WriteLine("NO HEARTBEAT");
                    vnpSession_OnDisconnected(0);
                }
                else
                {
                    _isDeviceDisconnected = false;
                    Thread.Sleep(7000);
                }
            }
        }

        /// <summary>
        /// Waits until the pairing reply (or Stop or teardown) sets the event, then sends a
        /// heartbeat every 5 seconds while running. On exit it sets the event;
        /// vnpSession_OnDisconnected resets it after the join.
        /// </summary>
        private void HandleHeartBeat()
        {
            _heartBeatEvent.WaitOne();
            while (_isRunning)
            {
                Thread.Sleep(5000);
                // Rechecked after the sleep so that no heartbeat is sent once Stop or teardown has
                // run during the wait.
                if (_isRunning == false)
                {
                    break;
                }

                // Stop can null the session from another thread, so both the reference and the
                // connection are checked before each send.
                if (vnpDeviceSession != null && vnpDeviceSession.IsConnected == true)
                {
                    vnpDeviceSession.SendHeartBeatRequest(_abytObjectID, _abytDeviceSessionID);
                }
            }
            _heartBeatEvent.Set();
        }

        /// <summary>
        /// Like every PTZ, preset, auto-pan, scan, pattern, focus and area-zoom command below, this
        /// sends only when the device session exists and is connected. Otherwise it silently does
        /// nothing. The value is passed through unchanged.
        /// </summary>
        public void PtzUp(int value)
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected == true)
            {
                vnpDeviceSession.SendPtzRequest(_abytObjectID, _abytDeviceSessionID, PTZCommand.UP, value);
            }
        }

        public void PtzDown(int value)
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected == true)
            {
                vnpDeviceSession.SendPtzRequest(_abytObjectID, _abytDeviceSessionID, PTZCommand.DOWN, value);
            }
        }
        public void PtzLeft(int value)
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected == true)
            {
                vnpDeviceSession.SendPtzRequest(_abytObjectID, _abytDeviceSessionID, PTZCommand.LEFT, value);
            }
        }
        public void PtzRight(int value)
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected == true)
            {
                vnpDeviceSession.SendPtzRequest(_abytObjectID, _abytDeviceSessionID, PTZCommand.RIGHT, value);
            }
        }
        public void PtzUpLeft(int value)
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected == true)
            {
                vnpDeviceSession.SendPtzRequest(_abytObjectID, _abytDeviceSessionID, PTZCommand.UP_LEFT, value);
            }
        }
        public void PtzUpRight(int value)
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected == true)
            {
                vnpDeviceSession.SendPtzRequest(_abytObjectID, _abytDeviceSessionID, PTZCommand.UP_RIGHT, value);
            }
        }
        public void PtzDownLeft(int value)
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected == true)
            {
                vnpDeviceSession.SendPtzRequest(_abytObjectID, _abytDeviceSessionID, PTZCommand.DOWN_LEFT, value);
            }
        }
        public void PtzDownRight(int value)
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected == true)
            {
                vnpDeviceSession.SendPtzRequest(_abytObjectID, _abytDeviceSessionID, PTZCommand.DOWN_RIGHT, value);
            }
        }
        public void ZoomIn(int value)
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected == true)
            {
                vnpDeviceSession.SendPtzRequest(_abytObjectID, _abytDeviceSessionID, PTZCommand.ZOOM_IN, value);
            }
        }
        public void ZoomOut(int value)
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected == true)
            {
                vnpDeviceSession.SendPtzRequest(_abytObjectID, _abytDeviceSessionID, PTZCommand.ZOOM_OUT, value);
            }
        }
        /// <summary>
        /// Sends the STOP PTZ command with the given value, under the same connected-session check.
        /// </summary>
        public void PtzStop(int value)
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected == true)
            {
                vnpDeviceSession.SendPtzRequest(_abytObjectID, _abytDeviceSessionID, PTZCommand.STOP, value);
            }
        }

        /// <summary>
        /// The index and name are passed to the device session as given. The device's reply is only
        /// logged, in the CMD_PRESET case.
        /// </summary>
        public void MovePreset(int presetIndex, string presetName)
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected == true)
            {
                vnpDeviceSession.SendPresetRequest(_abytObjectID, _abytDeviceSessionID, PresetCommand.MOVE, presetIndex, presetName);
            }
        }
        public void AddPreset(int presetIndex, string presetName)
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected == true)
            {
                vnpDeviceSession.SendPresetRequest(_abytObjectID, _abytDeviceSessionID, PresetCommand.ADD, presetIndex, presetName);
            }
        }
        public void DeletePreset(int presetIndex, string presetName)
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected == true)
            {
                vnpDeviceSession.SendPresetRequest(_abytObjectID, _abytDeviceSessionID, PresetCommand.DELETE, presetIndex, presetName);
            }
        }
        /// <summary>
        /// Sends index 0 and a null name, since DELETE_ALL names no single preset.
        /// </summary>
        public void DeleteAllPreset()
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected == true)
            {
                vnpDeviceSession.SendPresetRequest(_abytObjectID, _abytDeviceSessionID, PresetCommand.DELETE_ALL, 0, null);
            }
        }
        /// <summary>
        /// The reply is parsed in the CMD_PRESET GETLIST branch and delivered through
        /// OnPresetListReceived.
        /// </summary>
        public void GetPresetList()
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected == true)
            {
                vnpDeviceSession.SendPresetRequest(_abytObjectID, _abytDeviceSessionID, PresetCommand.GETLIST, 0, null);
            }
        }

        /// <summary>
        /// Auto-pan, scan and pattern each have start and stop requests, with no reply handling
        /// beyond the default log.
        /// </summary>
        public void StartAutoPan()
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected == true)
            {
                vnpDeviceSession.SendAutoPanRequest(_abytObjectID, _abytDeviceSessionID, AutoPanCommand.START);
            }
        }
        public void StopAutoPan()
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected == true)
            {
                vnpDeviceSession.SendAutoPanRequest(_abytObjectID, _abytDeviceSessionID, AutoPanCommand.STOP);
            }
        }
        public void StartScan()
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected == true)
            {
                vnpDeviceSession.SendScanRequest(_abytObjectID, _abytDeviceSessionID, ScanCommand.START);
            }
        }
        public void StopScan()
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected == true)
            {
                vnpDeviceSession.SendScanRequest(_abytObjectID, _abytDeviceSessionID, ScanCommand.STOP);
            }
        }

        public void StartPattern()
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected == true)
            {
                vnpDeviceSession.SendPatternRequest(_abytObjectID, _abytDeviceSessionID, PatternCommand.START);
            }
        }
        public void StopPattern()
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected == true)
            {
                vnpDeviceSession.SendPatternRequest(_abytObjectID, _abytDeviceSessionID, PatternCommand.STOP);
            }
        }
        /// <summary>
        /// Focus is sent as PTZ commands and shares the PTZ reply path, which only logs.
        /// </summary>
        public void SetFocusNear(int value)
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected == true)
            {
                vnpDeviceSession.SendPtzRequest(_abytObjectID, _abytDeviceSessionID, PTZCommand.FOCUS_NEAR, value);
            }
        }
        public void SetFocusFar(int value)
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected == true)
            {
                vnpDeviceSession.SendPtzRequest(_abytObjectID, _abytDeviceSessionID, PTZCommand.FOCUS_FAR, value);
            }
        }

        /// <summary>
        /// In AZMode 0, the inputs are rescaled before sending: y is shifted by 5, x is divided by
        /// 0.009375, y is divided by 0.01125, and zoom is lowered by 0x8000. Example: x 0.75, y 4
        /// and zoom 0x9000 become 80, 800 and 0x1000. Other modes send x, y and zoom unchanged
        /// apart from rounding.
        /// </summary>
        public void SetAreaZoom(double x, double y, int zoom, int AZMode)
        {
            Debug.WriteLine("SetAreaZoom {0}, {1}, {2:X}", x, y, zoom);
            if (AZMode == 0)
            {
                y = y + 5d;
                x /= 0.009375;
                y /= 0.01125;
                zoom = zoom - 0x8000;
            }
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected == true)
            {
                // Converting through decimal first keeps 15 significant digits, so values like
                // 79.99999999999999 become 80. Convert.ToInt32 then rounds to the nearest integer,
                // with ties going to even.
                vnpDeviceSession.SendAreazoomMoveRequest(_abytObjectID, _abytDeviceSessionID,
                    Convert.ToInt32(Convert.ToDecimal(x)),
                    Convert.ToInt32(Convert.ToDecimal(y)),
                    zoom);
            }
        }
        /// <summary>
        /// Passes the selection rectangle and the screen and source sizes to the device session
        /// unchanged; no scaling is done here.
        /// </summary>
        public void SetAreaZoom2(int left, int top, int right, int bottom,int screen_width, int screen_height, int src_width, int src_height)
        {
            Debug.WriteLine("SetAreaZoom2 {0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}",
                left,top,right,bottom,screen_width,screen_height,src_width,src_height);
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected == true)
            {
                vnpDeviceSession.SendAreazoomMoveRequest2(_abytObjectID, _abytDeviceSessionID,
                    left,top,right,bottom,screen_width,screen_height,src_width,src_height);
            }
        }
        /// <summary>
        /// The reply arrives in the CMD_AREA_ZOOM GET_POSITION branch, which raises
        /// OnAreazoomPositionReceived.
        /// </summary>
        public void SendGetAreaZoomPositionRequest()
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected == true)
            {
                vnpDeviceSession.SendAreazoomGetPosRequest(_abytObjectID, _abytDeviceSessionID);
            }
        }
        /// <summary>
        /// Sends the proprietary message request with the fixed argument 2, under the same
        /// connected-session check as the other commands.
        /// </summary>
        public void SendProprietaryMsgRequest()
        {
            if (vnpDeviceSession != null && vnpDeviceSession.IsConnected == true)
            {
                vnpDeviceSession.SendProprietaryMsgRequest(_abytObjectID, _abytDeviceSessionID, 2);
            }
        }
    }
}
