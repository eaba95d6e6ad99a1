/*
 * Connects the streaming client's callbacks to the page and runs the live, playback, talk and
 * listen paths. Start workers open a session and bind media stream sources to the video and sound
 * elements. For MJPEG, a background thread pulls JPEG frames and posts them to an image control
 * instead. Disconnect and error callbacks tear playback down and restart live play. The reconnect
 * path uses _isreconnect so that only one reconnect runs at a time. Profile changes first detach
 * and close the current sources, then build new ones for the codec and model and re-subscribe
 * them. Nearly all UI work is marshalled through Dispatcher.BeginInvoke, because client and worker
 * callbacks arrive off the UI thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Runtime.Serialization.Json;

using SELRELIA.DRAMEREL.VNPStreamer;
using SELRELIA.DRAMEREL.VNPMedia;
using System.Windows.Media.Imaging;
using System.Threading;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Browser;
using System.Windows.Threading;
using System.IO;
using WebViewer.Resources;

namespace WebViewer
{
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Gets the frame time from both the client and the video source, as wired in
        /// PlaybackWorker_DoWork. It shows the time only in Playback mode, zero-padding the year to
        /// four digits and the other fields to two.
        /// </summary>
        private void OnFrameTimeDisplayed(int year, int month, int day, int hour, int minute, int second)
        {
            if (_pageMode == PageMode.Playback)
            {
                // The callback can run on a non-UI thread, so the TextBlock is updated through the
                // dispatcher.
                Dispatcher.BeginInvoke(() =>
                {
                    TimeDisplay.Text = string.Format("{0:0000}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}", year, month, day, hour, minute, second);
                });
            }
        }

        private void OnCommandResponsed(CommandID commandID, int resCode)
        {
            // Posts an empty action to the UI thread, so the command ID and result code have no
            // effect here.
            Dispatcher.BeginInvoke(() =>
            {
            });
        }

        /// <summary>
        /// Handles errors raised by the video stream source, which ProfileChange and
        /// PlaybackWorker_DoWork subscribe to. It restarts live play and sets _isFailedPlay.
        /// </summary>
        private void VNPClient_OnError()
        {
            // The restart sequence runs on the UI thread, so the one-second pause between StopPlay
            // and StartLivePlay blocks that thread for its length.
            Dispatcher.BeginInvoke(() =>
           {
               StopPlay();
               Thread.Sleep(1000);
               StartLivePlay();
               _isFailedPlay = true;
           });
        }

        private void OnPresetListReceived(string presetList)
        {
            // For example, "1:Door,2:Gate," gives three items: the go-to entry, then PRESET plus "
            // 1 Door" and PRESET plus " 2 Gate". Empty pieces, such as the one after a trailing
            // comma, are dropped.
            Dispatcher.BeginInvoke(() =>
            {
                // "number:name," for each preset the camera holds
                PresetListComboBox.Items.Clear();
                // Index 0 is always the go-to placeholder, so selecting index 0 afterwards resets
                // the combo box to that entry.
                PresetListComboBox.Items.Add(Strings.GOTO_PRESET);
                foreach (string preset in presetList.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    PresetListComboBox.Items.Add(Strings.PRESET + " " + preset.Replace(':', ' ').Trim());
                PresetListComboBox.SelectedIndex = 0;
            });
        }

        private void OnDisconnect(int mode)
        {
            // A new delegate with the same target and method compares equal to the subscribed one,
            // so this removes the existing handler. The sources then stop receiving frames before
            // any restart begins.
            _VNPClient.OnVideoFrameCompleted -= new VNPClient.OnVideoFrameCompletedHandler(_VNPMediaVideoSource.OnVideo);
            if (!_isNoAudio)
                _VNPClient.OnAudioFrameCompleted -= new VNPClient.OnAudioFrameCompletedHandler(_VNPMediaAudioSource.OnAudio);
            // Mode 3 ends playback on the UI thread with the profile-not-available message and
            // does not reconnect.
            if (mode == 3)
            {
                Dispatcher.BeginInvoke(() =>
                {
                    StopPlay();
                    MessageBox.Show(Strings.PROFILE_NOT_AVAILABLE);
                });
            }
            else
            {
                // This pause happens on the client's callback thread, before either restart path
                // starts.
                Thread.Sleep(1000);
                // These modes reconnect through a separate background thread. Any other mode,
                // Playback included, goes straight to StopPlay followed by StartLivePlay on the UI
                // thread.
                if (_pageMode == PageMode.Live || _pageMode == PageMode.IVRule || _pageMode == PageMode.IVandMDRule || _pageMode == PageMode.PrivacyZone || _pageMode == PageMode.MaskPolygon || _pageMode == PageMode.VAMaskRect || _pageMode == PageMode.PTZ || _pageMode == PageMode.BackLightCompensation || _pageMode == PageMode.ROIArea || _pageMode == PageMode.Privacy7000)
                {
                    new Thread(new ThreadStart(ReconnectHandler)) { IsBackground = true, Name = "Reconnect Thread" }.Start();
                }
                else
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        StopPlay();
                        StartLivePlay();
                    });
                }
            }
        }

        /// <summary>
        /// Runs on its own background thread. It waits one second, then queues a stop and restart
        /// of live play on the UI thread.
        /// </summary>
        private void ReconnectHandler()
        {
            Debug.WriteLine("TRYING RECONNECT");
            // _isreconnect stays true until the queued UI action runs. Any further disconnects in
            // that window only log and return, so restarts do not pile up.
            if (!_isreconnect)
            {
                _isreconnect = true;
                Thread.Sleep(1000);
                Debug.WriteLine("RECONNNECT START.....");
                Dispatcher.BeginInvoke(() =>
                {
                    StopPlay();
                    Thread.Sleep(1000);
                    // The flag is cleared before StartLivePlay, so a disconnect raised during the
                    // new start can schedule another reconnect.
                    _isreconnect = false;
                    StartLivePlay();
                });
            }
            else
                Debug.WriteLine("RECONNECT FAILED - ALREADY TRYING RECONNECT...");
            Debug.WriteLine("RECONNECTING HANDLER ENDS!");
        }
 
        
        /// <summary>
        /// Serialises a WriteableBitmap as an uncompressed 32-bit BMP: a 14-byte file header, a
        /// 40-byte info header, then the pixel rows. It is used only when reduceJpegFrame is set.
        /// </summary>
        private byte[] MakeBitmap(WriteableBitmap bitmap)
        {
            int CAPTURE_WIDTH = bitmap.PixelWidth;
            int CAPTURE_HEIGHT = bitmap.PixelHeight;
            MemoryStream stream = new MemoryStream();

            stream.WriteByte((byte)'B');
            stream.WriteByte((byte)'M');

            // Each pixel takes 4 bytes after the 54 header bytes. For 640x480, that is 307200 * 4
            // + 54 = 1228854, written little-endian in the next four bytes.
            long fullSize = bitmap.Pixels.Length * 4 + 54;
            stream.WriteByte((byte)(fullSize));
            stream.WriteByte((byte)(fullSize >> 8));
            stream.WriteByte((byte)(fullSize >> 16));
            stream.WriteByte((byte)(fullSize >> 24));

            // The four reserved bytes are zero. The little-endian value 54 that follows is the
            // offset where the pixel data starts.
            stream.WriteByte(0);
            stream.WriteByte(0);
            stream.WriteByte(0);
            stream.WriteByte(0);
            stream.WriteByte(54);
            stream.WriteByte(0);
            stream.WriteByte(0);
            stream.WriteByte(0);
            // Header size 40, followed by width and height as little-endian 32-bit values. A
            // positive height means the rows are stored bottom-up.
            stream.WriteByte(40);
            stream.WriteByte(0);
            stream.WriteByte(0);
            stream.WriteByte(0);
            stream.WriteByte((byte)(CAPTURE_WIDTH));
            stream.WriteByte((byte)(CAPTURE_WIDTH >> 8));
            stream.WriteByte((byte)(CAPTURE_WIDTH >> 16));
            stream.WriteByte((byte)(CAPTURE_WIDTH >> 24));
            stream.WriteByte((byte)(CAPTURE_HEIGHT));
            stream.WriteByte((byte)(CAPTURE_HEIGHT >> 8));
            stream.WriteByte((byte)(CAPTURE_HEIGHT >> 16));
            stream.WriteByte((byte)(CAPTURE_HEIGHT >> 24));
            // One colour plane, followed by the bit count.
            stream.WriteByte(1);
            stream.WriteByte(0);
            stream.WriteByte(32); //Bit Counts
            stream.WriteByte(0);
            // Compression, image size, resolution and palette fields are all left at zero, which
            // brings the header to exactly 54 bytes.
            stream.WriteByte(0);
            stream.WriteByte(0);
            stream.WriteByte(0);
            stream.WriteByte(0);
            stream.WriteByte(0);
            stream.WriteByte(0);
            stream.WriteByte(0);
            stream.WriteByte(0);
            stream.WriteByte(0);
            stream.WriteByte(0);
            stream.WriteByte(0);
            stream.WriteByte(0);
            stream.WriteByte(0);
            stream.WriteByte(0);
            stream.WriteByte(0);
            stream.WriteByte(0);
            stream.WriteByte(0);
            stream.WriteByte(0);
            stream.WriteByte(0);
            stream.WriteByte(0);
            stream.WriteByte(0);
            stream.WriteByte(0);
            stream.WriteByte(0);
            stream.WriteByte(0);

            // Rows are written from the last row of Pixels to the first, to match the bottom-up
            // order that the positive height declares.
            for (int j = CAPTURE_HEIGHT - 1; j >= 0; j--)
            {
                for (int i = 0; i < CAPTURE_WIDTH; i++)
                {

                    int pixel = bitmap.Pixels[CAPTURE_WIDTH * j + i];

                    // The low three bytes of each int are written in order: blue, green, red. The
                    // fourth byte is written as 0, so the top byte of the pixel is not carried
                    // over.
                    stream.WriteByte((byte)(pixel & 0xFF));
                    stream.WriteByte((byte)((pixel >> 8) & 0xFF));
                    stream.WriteByte((byte)((pixel >> 16) & 0xFF));
                    stream.WriteByte(0);

                }

            }
            return stream.ToArray();
        }
        
        /// <summary>
        /// Runs on the MJPEG decoder thread. It keeps dequeuing frames while _isRunning is true and
        /// returns as soon as GetNextVideoFrame yields null.
        /// </summary>
        private void DecodeAndRenderJPEGFrame()
        {
            while (_isRunning)
            {
                // Clearing _isRunning in ProfileChange_ParseOnly only ends the loop at its next
                // check, so a frame already dequeued is still posted.
                FrameInfo fInfo =  _VNPMediaVideoSource.GetNextVideoFrame();
                if (fInfo == null)
                {

                    return;
                }
                // Decoding happens inside the posted action, so the loop can queue frames faster
                // than the UI thread renders them.
                VNPJpgViewer.Dispatcher.BeginInvoke(() =>
                {
                    try
                    {
                        MemoryStream aa = new MemoryStream(fInfo.Frame);
                        // Normally the decoded JPEG is shown directly. With reduceJpegFrame set,
                        // it is round-tripped through MakeBitmap into a WriteableBitmap first.
                        if (!reduceJpegFrame)
                            VNPJpgViewer.Source = PictureDecoder.DecodeJpeg(aa, _width, _height);
                        else
                        {
                            BitmapImage src = PictureDecoder.DecodeJpeg(aa, _width, _height);
                            WriteableBitmap dest = new WriteableBitmap(src);
                            byte[] test = MakeBitmap(dest);
                            MemoryStream gg = new MemoryStream(test);
                            dest.SetSource(gg);
                            VNPJpgViewer.Source = dest;
                        }
                        aa.Dispose();
                        aa.Close();
                        aa = null;
                    }
                    catch
                    {
                        // A decode or render failure stops playback only when the media connection
                        // is gone. While the connection is still up, the frame is just skipped.
                        if (!_VNPClient.IsConnectedMedia)
                        {
                            Debug.WriteLine("StopPlay() : 1");
                            _VNPClient.MediaStop();
                            StopPlay();
                        }
                    }


                });
            }
        }

        /// <summary>
        /// Exposed to page script through the HTML bridge. It only turns the reduced path on; no
        /// code here turns it off.
        /// </summary>
        [ScriptableMember]
        public void SetReduceJPEGFrame()
        {
            reduceJpegFrame = true;
        }

        private void TalkBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            // The flag is flipped first. If StartTalk fails, it is flipped back so the button
            // image and state stay in agreement.
            _isTalkStarted = !_isTalkStarted;
            if (!_isTalkStarted)
            {
                StopTalk();
                TalkBtn.Source = _talkStopped;
            }
            else
            {
                if (!StartTalk())
                {
                    TalkBtn.Source = _talkStopped;
                    _isTalkStarted = !_isTalkStarted;
                }
                else
                    TalkBtn.Source = _talkStarted;
            }
        }

        private void TalkBtn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marks the press as handled so it does not bubble to parent elements; the toggle
            // itself happens on button up.
            e.Handled = true;
        }

        private void ListenBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            // Listening is toggled by volume alone: 0 mutes, and _listenVolume restores. The audio
            // element keeps playing either way.
            _isListenStarted = !_isListenStarted;
            if (!_isListenStarted)
            {
                ListenBtn.Source = _listenStopped;
                VNPSound.Volume = 0.0;
            }
            else
            {
                ListenBtn.Source = _listenStarted;
                VNPSound.Volume = _listenVolume;
            }
        }

        private void ListenBtn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Starts microphone capture for two-way audio and returns whether device access was
        /// granted. The capture sink is created once, reused on later calls, and cleared by
        /// StopTalk.
        /// </summary>
        private bool StartTalk()
        {

            // Any capture left running from an earlier session is stopped before a new one starts.
            if (_audioSink != null && _audioSink.CaptureSource != null)
            {

                Debug.WriteLine("Stop() : 1");
                _audioSink.CaptureSource.Stop();
            }
            
            _VNPClient.CreateTalkSession();
            bool perm = CaptureDeviceConfiguration.AllowedDeviceAccess;
            if (!perm)
                perm = CaptureDeviceConfiguration.RequestDeviceAccess();

            // For MJPEG, live play is paused while access is requested and the device is set up.
            // It is resumed on both the error path and the normal exit.
            if (_videoCodecType == CodecType.MJPEG)
                PauseLivePlay();

            if (perm)
            {

                if (_audioSink == null)
                {
                    CaptureSource captureSource = new CaptureSource()
                    {
                        AudioCaptureDevice = CaptureDeviceConfiguration.GetDefaultAudioCaptureDevice()
                    };

                    try
                    {
                        // Picks the first supported format that is mono, 16-bit and 8000 samples
                        // per second. If no format matches, the device keeps its current
                        // DesiredFormat.
                        foreach (AudioFormat format in captureSource.AudioCaptureDevice.SupportedFormats)
                        {
                            if (format.Channels == 1 && format.BitsPerSample == 16 && format.SamplesPerSecond == 8000)
                            {
                                captureSource.AudioCaptureDevice.DesiredFormat = format;
                                break;
                            }
                        }
                    }
                    catch (Exception f)
                    {
                        _isFailStatus = true;
                        if (_videoCodecType == CodecType.MJPEG)
                            ResumeLivePlay();
                        HtmlPage.Window.Alert(Strings.TXT_AUDIOCAPTUREDEVERR);
                        return false;
                    }

                    _audioSink = new EvtaFen.Audio.Devices.PCMAudioSink();
                    // Each captured buffer is passed to OnAudioCaptured, which encodes it and
                    // sends it as a talk packet.
                    _audioSink.OnData += (sink, sampleTime, duration, data) => OnAudioCaptured(data);
                    _audioSink.CaptureSource = captureSource;
                }

                _audioSink.CaptureSource.Start();
            }
            if (_videoCodecType == CodecType.MJPEG)
                ResumeLivePlay();
            // When access is denied, no capture starts and false is returned, so the caller resets
            // the talk button.
            return perm;
        }

        void OnAudioCaptured(byte[] data)
        {
            // A new encoder is created and initialised for every captured buffer, so no encoder
            // state carries over between packets.
            EvtaFen.Audio.SpeechEncoder encoder = new EvtaFen.Audio.SpeechEncoder { Codec = EvtaFen.Audio.SpeechCodec.G711U };
            encoder.Init();
            _VNPClient.SendTalkPacket(encoder.Encode(data));
        }

        private void StopTalk()
        {
            // The worker only posts the teardown to the UI thread, so the capture stop and cleanup
            // run there.
            BackgroundWorker _templateDeleter = new BackgroundWorker();
            _templateDeleter.DoWork += new DoWorkEventHandler((s, e) =>
            {
                Dispatcher.BeginInvoke(() =>
                {
                    // The loop body runs at most once, since both the catch and the normal path
                    // break. The sink is cleared and the talk session released whether or not Stop
                    // threw.
                    while (true)
                    {
                        try
                        {

                            Debug.WriteLine("Stop() : 2");
                            _audioSink.CaptureSource.Stop();
                        }
                        catch (Exception g)
                        {
                            Debug.WriteLine("Capture Stop was failed!");
                            break;
                        }
                        break;
                    }
                    Debug.WriteLine("Capture Stop was successful!");
                    _audioSink.CaptureSource = null;
                    // Clearing _audioSink makes the next StartTalk build a fresh capture source
                    // and sink.
                    _audioSink = null;
                    _VNPClient.ReleaseTalkSession();
                });
            });
            _templateDeleter.RunWorkerAsync();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {

            Debug.WriteLine("StopPlay() : 2");
            StopPlay();
        }

        private static void SuppressMouseButton(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Runs on a BackgroundWorker thread. Flag 1 is always passed, and 2 is added only when an
        /// audio codec is configured.
        /// </summary>
        private void StartLivePlay_DoWork(object s, DoWorkEventArgs e)
        {
            _VNPClient.Start(1 | (_audioCodecType == CodecType.NONE ? 0 : 2), _ipAddress, _devicePort, _profileID, _username, _password);
            Debug.WriteLine("CONNNECT OK.....");
        }

        /// <summary>
        /// Runs after the connect worker finishes. It binds the stream sources to the media
        /// elements and picks the viewer that matches the codec.
        /// </summary>
        private void StartLivePlay_RunWorkerCompleted(object s, RunWorkerCompletedEventArgs e)
        {
            if (_VNPMediaVideoSource == null)
            {
                Debug.WriteLine("No VNP Video Source!");
                Debug.WriteLine("StopPlay() : 6");
                StopPlay();
                _isFailedPlay = true;
            }
            else
            {
                // If binding or playing the sources throws, playback is stopped. After a
                // three-second pause on this thread, the host page's Refresh script function is
                // invoked.
                try
                {
                    VNPViewer.SetSource(_VNPMediaVideoSource);
                    VNPViewer.Play();
                    if (!_isNoAudio)
                    {
                        VNPSound.SetSource(_VNPMediaAudioSource);
                        VNPSound.Play();
                    }
                }
                catch
                {
                    Debug.WriteLine("StopPlay() : 7");
                    StopPlay();
                    _isFailedPlay = true;
                    Debug.WriteLine("ERRoRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRR!");
                    Thread.Sleep(3000);
                    HtmlPage.Window.Invoke("Refresh", "");
                }

                // MJPEG frames are shown in the image control by the decoder thread, so the media
                // element is hidden. Other codecs render through the media element.
                if (_videoCodecType == CodecType.MJPEG)
                {
                    VNPViewer.Visibility = Visibility.Collapsed;
                    VNPJpgViewer.Visibility = Visibility.Visible;
                    _isJpegDecodeError = false;
                    _isRunning = true;
                    _jpegDecoder = new Thread(new ThreadStart(DecodeAndRenderJPEGFrame));
                    _jpegDecoder.IsBackground = true;
                    _jpegDecoder.Start();
                }
                else
                {
                    VNPViewer.Visibility = Visibility.Visible;
                    VNPJpgViewer.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Tears down the current media without disconnecting the client. It stops the players,
        /// ends the MJPEG loop, and unsubscribes and closes both sources. _isProfileChanging is set
        /// for the duration.
        /// </summary>
        private void ProfileChange_ParseOnly()
        {
            _isProfileChanging = true;
            Debug.WriteLine("Stop() : 4");
            _VNPClient.MediaStop();
            VNPJpgViewer.Source = null;

            Debug.WriteLine("Stop() : 5");
            VNPViewer.Stop();
            if (!_isNoAudio)
            {
                Debug.WriteLine("Stop() : 6");
                VNPSound.Stop();
            }
            // Clearing _isRunning lets DecodeAndRenderJPEGFrame exit at its next check. The thread
            // reference is dropped without being joined.
            _isRunning = false;
            _jpegDecoder = null;
            if (_VNPMediaVideoSource != null)
            {
                _VNPClient.OnVideoFrameCompleted -= new VNPClient.OnVideoFrameCompletedHandler(_VNPMediaVideoSource.OnVideo);
                _VNPMediaVideoSource.Close();
                _VNPMediaVideoSource = null;
            }
            if (!_isNoAudio)
            {
                if (_VNPMediaAudioSource != null)
                {
                    _VNPClient.OnAudioFrameCompleted -= new VNPClient.OnAudioFrameCompletedHandler(_VNPMediaAudioSource.OnAudio);
                    _VNPMediaAudioSource.Close();
                    _VNPMediaAudioSource = null;
                }
            }

            Thread.Sleep(1000);
            _isProfileChanging = false;
        }
        /// <summary>
        /// Builds new stream sources for the current codec and model, subscribes them to the
        /// client, and switches the client's profile. It adds handlers without removing earlier
        /// ones; ProfileChange_ParseOnly is the method here that detaches them.
        /// </summary>
        private void ProfileChange()
        {
            // With no video codec, the change fails: a failure message is shown, playback is
            // stopped and the changing flag is cleared.
            if (_videoCodecType == CodecType.NONE)
            {
                MessageBox.Show(Strings.FAILURE);
                Debug.WriteLine("StopPlay() : 8");
                StopPlay();
                _isProfileChanging = false;
                return;
            }
            if (_videoCodecType == CodecType.H264)
            {
                // The H.264 source parameters depend on the "model" init parameter. The three
                // groups differ in the fourth constructor value and the final flag.
                if (Application.Current.Host.InitParams["model"].Equals("SNP-3120V") ||
                    Application.Current.Host.InitParams["model"].Equals("SNV-3120") ||
                    Application.Current.Host.InitParams["model"].Equals("SNP-3120VH") ||
                    Application.Current.Host.InitParams["model"].Equals("SNP-3120") ||
                    Application.Current.Host.InitParams["model"].Equals("SPE-1600R") ||
                    Application.Current.Host.InitParams["model"].Equals("SPE-400") ||
                    Application.Current.Host.InitParams["model"].Equals("SPE-100"))
                {
                    _VNPMediaVideoSource = new VNPMediaVideoStreamSource(_width, _height, _videoCodecType, 100, 2000000, false);
                    if (!_isNoAudio)
                        _VNPMediaAudioSource = new VNPMediaAudioStreamSource(_audioCodecType, 100);
                }
                else if (Application.Current.Host.InitParams["model"].Equals("SNB-1000") || Application.Current.Host.InitParams["model"].Equals("SND-1010"))
                {
                    // For this model group, no audio source is created here.
                    _VNPMediaVideoSource = new VNPMediaVideoStreamSource(_width, _height, _videoCodecType, 100, 1500000, true);
                }
                else
                {
                    _VNPMediaVideoSource = new VNPMediaVideoStreamSource(_width, _height, _videoCodecType, 100, 1000000, false);
                    if (!_isNoAudio)
                        _VNPMediaAudioSource = new VNPMediaAudioStreamSource(_audioCodecType, 100);
                }

                // When the H.264 frame rate is between 1 and 5, SetPrevCount(30) is applied to the
                // new source.
                if (_h264fps > 0 && _h264fps <= 5)
                {
                    _VNPMediaVideoSource.SetPrevCount(30);

                }
            }
            else
            {
                _VNPMediaVideoSource = new VNPMediaVideoStreamSource(_width, _height, _videoCodecType, 100);
                if (!_isNoAudio)
                    _VNPMediaAudioSource = new VNPMediaAudioStreamSource(_audioCodecType, 100);
            }
            _VNPClient.OnVideoFrameCompleted += new VNPClient.OnVideoFrameCompletedHandler(_VNPMediaVideoSource.OnVideo);
            if (!_isNoAudio)
                _VNPClient.OnAudioFrameCompleted += new VNPClient.OnAudioFrameCompletedHandler(_VNPMediaAudioSource.OnAudio);

            // Uses the same flag rule as StartLivePlay_DoWork: 1 always, with 2 added when audio
            // is configured.
            _VNPClient.ChangeProfile(1 | (_audioCodecType == CodecType.NONE ? 0 : 2),
                _profileID);

            VNPViewer.SetSource(_VNPMediaVideoSource);
            VNPViewer.Play();
            if (!_isNoAudio)
            {
                VNPSound.SetSource(_VNPMediaAudioSource);
                VNPSound.Play();
            }
            if (_videoCodecType == CodecType.MJPEG)
            {
                VNPViewer.Visibility = Visibility.Collapsed;
                VNPJpgViewer.Visibility = Visibility.Visible;
                _isRunning = true;
                _jpegDecoder = new Thread(new ThreadStart(DecodeAndRenderJPEGFrame));
                _jpegDecoder.IsBackground = true;
                _jpegDecoder.Start();
            }
            else
            {
                VNPViewer.Visibility = Visibility.Visible;
                VNPJpgViewer.Visibility = Visibility.Collapsed;
            }
            // The error handler is attached after playback has been set up, so errors raised
            // before this point do not reach VNPClient_OnError.
            _VNPMediaVideoSource.OnError += new VNPMediaVideoStreamSource.OnErrorHandler(VNPClient_OnError);
        }

        /// <summary>
        /// Runs on a worker thread. It creates a fresh client for playback and wires all of its
        /// callbacks to this page. The video source, and the audio source unless _isNoAudio is set,
        /// must already exist because their methods are bound here.
        /// </summary>
        private void PlaybackWorker_DoWork(object s, DoWorkEventArgs e)
        {
            _VNPClient = new VNPClient();
            _VNPClient.OnVideoFrameCompleted += new VNPClient.OnVideoFrameCompletedHandler(_VNPMediaVideoSource.OnVideo);
            if (!_isNoAudio)
                _VNPClient.OnAudioFrameCompleted += new VNPClient.OnAudioFrameCompletedHandler(_VNPMediaAudioSource.OnAudio);

            _VNPClient.OnEventOccurred += new VNPClient.OnEventOccurredHandler(OnEvent);

            _VNPClient.OnDisconnected += new VNPClient.OnDisconnectedHandler(OnDisconnect);

            _VNPClient.OnFrameTimeDisplayed += new VNPClient.OnFrameTimeDisplayedHandler(OnFrameTimeDisplayed);

            _VNPClient.OnCommandResponsed += new VNPClient.OnResponseHandler(OnCommandResponsed);

            _VNPClient.OnPresetListReceived += new VNPClient.OnPresetListReceivedHandler(OnPresetListReceived);

            _VNPClient.OnAreazoomPositionReceived += new VNPClient.OnAreazoomPositionReceivedHandler(OnAreazoomPositionReceived);

            // Frame times from the video source and from the client both go to
            // OnFrameTimeDisplayed.
            _VNPMediaVideoSource.OnFrameTimeDisplayed += new VNPMediaVideoStreamSource.OnFrameTimeDisplayedHandler(OnFrameTimeDisplayed);

            _VNPMediaVideoSource.OnError += new VNPMediaVideoStreamSource.OnErrorHandler(VNPClient_OnError);

            // Starts the playback session using the start and end time bytes and the event type,
            // with 48 as the first argument.
            _VNPClient.Start(48, _ipAddress, _devicePort, _abytStartTime, _abytEndTime, _eventType, _username, _password);
        }
    }
}
