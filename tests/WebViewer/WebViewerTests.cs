using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests.WebViewer
{
    // The WebViewer's jobs as the page and its user drive them, against the camera stand-in.
    [Collection("Host")]
    public class WebViewerTests
    {
        [Fact]
        public void LivePlayBringsH264SamplesToTheViewerAndPcmToTheSound()
        {
            using (Viewer v = new Viewer())
            {
                v.Live();
                // Live only waited for the request's prefix. This checks the full line: profile 1,
                // codec 7, and both video and audio asked for.
                v.Wait("VNP MEDIA_REQUEST mode 3 live profile 1 codec 7 video audio");
                v.Shows("VNPViewer", "Visibility=Visible");
                v.Samples("VNPViewer", "Video");
                v.Samples("VNPSound", "Audio");
            }
        }

        [Fact]
        public void LivePlayOfMjpegDecodesTheFramesIntoTheImage()
        {
            using (Viewer v = new Viewer("mjpeg"))
            {
                v.Live(1, 2, 0);
                // With audio codec 0, the camera's line has nothing between "video" and the colon,
                // so this also checks that no audio was requested.
                v.Wait("VNP MEDIA_REQUEST mode 1 live profile 1 codec 2 video:");
                v.Shows("VNPJpgViewer", "Visibility=Visible");
                v.Shows("VNPJpgViewer", "Source=BitmapImage 320x240");
                // Shows returns once "Visibility" appears at all. The assertion then requires the
                // H.264 element to be collapsed while the JPEG image is in use.
                Assert.Contains("Visibility=Collapsed", v.Shows("VNPViewer", "Visibility"));
            }
        }

        [Fact]
        public void ACameraTooColdShowsItsTemperatureAndTheViewerTriesAgainTenSecondsLater()
        {
            using (Viewer v = new Viewer(temperature: -20))
            {
                v.Live();
                System.Diagnostics.Stopwatch cold = System.Diagnostics.Stopwatch.StartNew();
                v.Wait("VNP MEDIA_REQUEST mode 3 live profile 1 codec 7 video audio: too cold, PROPRIETARY_MSG temperature -20 C");
                v.Shows("TemperatureDisplay", "Visibility=Visible Opacity=1 Text=Current Sensor : -20.0°C");
                v.Options.Temperature = 25;
                // the viewer's own try, 10 s after the temperature came (its media monitor's come at 6 and 8 s),
                // stops the play before and streams
                System.Threading.Thread.Sleep(Math.Max(0, 9000 - (int)cold.ElapsedMilliseconds));
                int start = v.Host.Lines.Count;
                v.Wait("VNP session ", start);
                v.Wait("VNP LOGIN admin: session", start);
                v.Wait("VNP MEDIA_REQUEST mode 3 live profile 1 codec 7 video audio: media session", start);
                v.Shows("TemperatureDisplay", "Visibility=Collapsed");
                v.Samples("VNPViewer", "Video");
            }
        }

        [Fact]
        public void StopAndCloseEndTheSession()
        {
            using (Viewer v = new Viewer())
            {
                v.Live();
                v.Samples("VNPViewer", "Video");
                int start = v.Host.Lines.Count;
                v.Call("Stop");
                v.Wait("VNP session 1 closed", start);
                v.Live();
                v.Samples("VNPViewer", "Video");
                v.Call("Close");
                v.Wait("VNP session 2 closed", start);
            }
        }

        [Fact]
        public void ChangeProfileClosesTheMediaAndAsksForTheOther()
        {
            // Two profiles are offered, so profile 2 exists when ChangeProfile asks for it with
            // codec 2 (MJPEG).
            using (Viewer v = new Viewer("h264,mjpeg"))
            {
                v.Live();
                v.Samples("VNPViewer", "Video");
                int start = v.Host.Lines.Count;
                v.Call("ChangeProfile 320 240 2 2 17");
                // The old media session has to be closed before the request for profile 2. Both
                // waits read from start, after live play of profile 1.
                v.Wait("VNP MEDIA_REQUEST close media session 1", start);
                v.Wait("VNP MEDIA_REQUEST mode 3 live profile 2 codec 2", start);
                v.Shows("VNPJpgViewer", "Source=BitmapImage 320x240");
            }
        }

        [Fact]
        public void WhenTheCameraGoesAwayTheViewerConnectsAgain()
        {
            using (Viewer v = new Viewer())
            {
                v.Live();
                v.Samples("VNPViewer", "Video");
                int start = v.Host.Lines.Count, port = v.Camera.VnpPort;
                v.Camera.Stop();
                using (Camera.CameraStandIn again = new Camera.CameraStandIn(Camera.CameraOptions.Parse(new[] { "--vnp", port.ToString() }), Silverlight.HostHooks.Print))
                {
                    again.Start();
                    v.Wait("VNP LOGIN admin: session 1", start);
                    v.Wait("VNP MEDIA_REQUEST mode 3 live", start);
                    v.Samples("VNPViewer", "Video");
                    System.Threading.Thread.Sleep(4000);                            // and once: no second session after it
                    // After the 4 s pause, exactly one LOGIN may have come since start. A second
                    // one would mean the viewer reconnected twice.
                    Assert.Single(v.Host.Lines.Skip(start), l => l.StartsWith("VNP LOGIN"));
                }
            }
        }

        [Fact]
        public void ListenTurnsTheSoundOnAndOff()
        {
            using (Viewer v = new Viewer())
            {
                v.Live();
                v.Host.Run("click ListenBtn");
                v.Shows("ListenBtn", "bt_sound_cli.png");
                v.Shows("VNPSound", "Volume=0.2");
                v.Call("SetListenVolume 5");
                v.Shows("VNPSound", "Volume=1");
                v.Host.Run("click ListenBtn");
                v.Shows("ListenBtn", "bt_sound_no_cli.png");
                // The trailing space keeps "Volume=0.2" or other values starting with 0 from
                // matching, so only a volume of exactly 0 passes.
                v.Shows("VNPSound", "Volume=0 ");
            }
        }

        [Fact]
        public void TalkSendsTheCapturedAudioToTheCameraAsMuLaw()
        {
            using (Viewer v = new Viewer())
            {
                v.Live();
                v.Samples("VNPViewer", "Video");
                v.Host.Run("click TalkBtn");
                // The session id is the last word of the camera's line. The TALK line expected
                // below must carry the same id.
                string session = v.Wait("VNP MEDIA_REQUEST mode 4 talk: media session").Split(' ').Last();
                v.Shows("TalkBtn", "bt_mic_cli.png");
                string pcm = Path.GetTempFileName();
                // Each sample is a 16-bit short of 2 bytes, so 160 samples are 320 bytes of PCM.
                // Their amplitude is 8000, a sine with period about 31 samples.
                File.WriteAllBytes(pcm, Enumerable.Range(0, 160).SelectMany(i => BitConverter.GetBytes((short)(8000 * Math.Sin(i / 5.0)))).ToArray());
                // 160 samples of 16-bit PCM, 160 bytes of µ-law once the viewer has the talk session
                string talk = "VNP TALK 160 bytes, media session " + session;
                // The file is fed again up to 50 times, 100 ms apart. The viewer may not have its
                // talk session yet, so early captures can be sent nowhere. Every capture must
                // report one capture taken.
                for (int i = 0; i < 50 && !v.Host.Lines.Contains(talk); i++, System.Threading.Thread.Sleep(100))
                    Assert.Contains("Captured: 1", v.Host.Run("capture " + pcm));
                File.Delete(pcm);
                Assert.Contains(talk, v.Host.Lines);
                v.Host.Run("click TalkBtn");
                // The talk socket belongs to live session 1, the first and only session in this
                // test.
                v.Wait("VNP talk socket of session 1 closed");
                v.Shows("TalkBtn", "bt_mic_no_cli.png");
            }
        }

        [Fact]
        public void EveryPtzMoveStopAndFocusReachesTheCamera()
        {
            using (Viewer v = new Viewer())
            {
                v.Live();
                string[] calls = { "PtzUp", "PtzDown", "PtzLeft", "PtzRight", "PtzUpLeft", "PtzUpRight", "PtzDownLeft", "PtzDownRight",
                    "ZoomIn", "ZoomOut", "PtzStop", "SetFocusNear", "SetFocusFar" };
                string[] commands = { "UP", "DOWN", "LEFT", "RIGHT", "UP_LEFT", "UP_RIGHT", "DOWN_LEFT", "DOWN_RIGHT",
                    "ZOOM_IN", "ZOOM_OUT", "STOP", "FOCUS_NEAR", "FOCUS_FAR" };
                for (int i = 0; i < calls.Length; i++)
                {
                    v.Call(calls[i] + " " + (i + 1));
                    v.Wait("VNP PTZ " + commands[i] + " " + (i + 1));
                }
            }
        }

        [Fact]
        public void PresetsFillTheListAndToursStartAndStop()
        {
            using (Viewer v = new Viewer())
            {
                v.Live();
                v.Call("AddPreset 1 Door");
                v.Call("AddPreset 2 Gate");
                v.Call("GetPresetList");
                // The list holds a first fixed entry, then the two added presets in order, joined
                // by "|".
                v.Shows("PresetListComboBox", "Items=直接執行至|鏡頭 1 Door|鏡頭 2 Gate");
                v.Call("MovePreset 2 Gate");
                v.Wait("VNP PRESET MOVE 2 Gate");
                v.Call("DeletePreset 1 Door");
                v.Wait("VNP PRESET DELETE 1 Door");
                v.Call("DeleteAllPreset");
                v.Wait("VNP PRESET DELETE_ALL");
                foreach (string tour in new[] { "AutoPan", "Scan", "Pattern" })
                {
                    v.Call("Start" + tour);
                    // ToUpper turns "AutoPan" into "AUTOPAN", matching how the camera logs each
                    // tour.
                    v.Wait("VNP " + tour.ToUpper() + " START");
                    v.Call("Stop" + tour);
                    v.Wait("VNP " + tour.ToUpper() + " STOP");
                }
            }
        }

        [Fact]
        public void AreaZoomMovesTheCameraToTheDrawnArea()
        {
            using (Viewer v = new Viewer())
            {
                v.Live();
                v.Call("DoAreaZoom");
                v.Wait("VNP AREA_ZOOM GET x=0 y=0 zoom=0");
                v.Shows("areazoom_dot", "Width=10");                      // the position came: drawing is open
                v.Host.Run("press TransformCanvas 200 140", "move TransformCanvas 260 200", "release TransformCanvas 260 200");
                // the area's middle, 70 of 160 right and 50 of 120 down at 1x, a 60 x 60 area: 12x
                Assert.Equal("VNP AREA_ZOOM MOVE x=2661 y=1461 zoom=3184", v.Wait("VNP AREA_ZOOM MOVE"));
            }
        }

        [Fact]
        public void PlaybackSearchesPlaysAndPauses()
        {
            using (Viewer v = new Viewer("mjpeg"))
            {
                v.Call("SetMode Playback");
                // The expected request line below fixes how these start and end values must reach
                // the camera. The two differ only in the minute, 4 against 14, a ten-minute
                // window.
                v.Call("SetStartTime 126 0 2 3 4 5");
                v.Call("SetEndTime 126 0 2 3 14 5");
                v.Call("SearchReady 127.0.0.1 " + v.Camera.VnpPort + " 320 240 0 2 admin admin");
                string session = v.Wait("VNP MEDIA_REQUEST mode 48 playback 2026-01-02T03:04:05 - 2026-01-02T03:14:05 profile 0 codec 2").Split(' ').Last();
                v.Wait("VNP SEARCH_CONTROL PLAY 2026-01-02T03:04:05 media session " + session);
                v.Shows("TimeDisplay", "Text=2026-01-02 03:04:");
                v.Shows("VNPJpgViewer", "Source=BitmapImage 320x240");
                int start = v.Host.Lines.Count;
                v.Call("SearchPause");
                v.Wait("VNP SEARCH_CONTROL STOP media session " + session, start);
                v.Call("SearchPlay");
                // The resumed PLAY repeats the first PLAY line word for word. Reading from start
                // makes only the PLAY after the pause count.
                v.Wait("VNP SEARCH_CONTROL PLAY 2026-01-02T03:04:05 media session " + session, start);
            }
        }

        [Fact]
        public void ASnapshotGoesToThePageAsABitmapInChunks()
        {
            using (Viewer v = new Viewer("mjpeg"))
            {
                v.Live(1, 2, 0);
                v.Shows("VNPJpgViewer", "Source=BitmapImage 320x240");
                int start = v.Host.Lines.Count;
                v.Host.Run("message SnapshotMessageReceive GetImage", "message SnapshotMessageReceive JPEGSnapshotRequest");
                // The chunk lines end with one "EOS" line. Only the lines before it carry Base64
                // data.
                v.Wait("Message JPEGFrameReceive: EOS", start);
                // Substring(26) strips "Message JPEGFrameReceive: ", which is 26 characters long.
                string[] chunks = v.Host.Lines.Skip(start).Where(l => l.StartsWith("Message JPEGFrameReceive: ")).Select(l => l.Substring(26)).ToArray();
                // Every data chunk but the last must be full, 4096 Base64 characters or 3072
                // bytes. The 307254-byte bitmap takes 409672 characters: 100 full chunks plus one
                // of 72.
                Assert.All(chunks.Take(chunks.Length - 2), c => Assert.Equal(4096, c.Length));
                byte[] bmp = Convert.FromBase64String(string.Concat(chunks.Take(chunks.Length - 1)));
                // A 54-byte BMP header followed by 320 x 240 pixels of 4 bytes each gives 307254
                // bytes.
                Assert.Equal(54 + 320 * 240 * 4, bmp.Length);
                Assert.Equal("BM", System.Text.Encoding.ASCII.GetString(bmp, 0, 2));
                // In the BMP format, bytes 2 to 5 hold the file's total size as a little-endian
                // int32.
                Assert.Equal(bmp.Length, BitConverter.ToInt32(bmp, 2));
                Assert.NotEqual(0, bmp[54]);                                // the camera's grey picture, not an empty one
            }
        }

        [Fact]
        public void FullScreenComesAndGoes()
        {
            using (Viewer v = new Viewer())
            {
                v.Call("SetFullScreenButtonVisible 1");
                v.Host.Run("click FullScreenBtn");
                v.Wait("FullScreen: True");
                v.Wait("Invoke: GetIVOverlay()");
                v.Shows("FullScreenBtn", "Visibility=Collapsed");
                // While full screen is on, the root takes the full-screen size the host reports
                // instead of 320 x 240.
                v.Shows("LayoutRoot", "Width=1024 Height=768");
                int start = v.Host.Lines.Count;
                v.Host.Run("escape");
                v.Wait("FullScreen: False", start);
                // On leaving full screen, the page's width is set back to the 320 set at
                // construction.
                v.Wait("Style: viewer.width = 320px", start);
                v.Shows("FullScreenBtn", "Visibility=Visible");
            }
        }

        [Fact]
        public void PtzLimitArrowsShowTheLimitBeingSet()
        {
            // The model passed is SNP-5200 rather than the constructor's default.
            using (Viewer v = new Viewer("h264", "SNP-5200"))
            {
                v.Call("PTZLimitArrowStartEnd panstart");
                v.Shows("PanLimitStartArea", "Visibility=Visible");
                v.Shows("PTZLimitStartTxtArea", "Visibility=Visible");
                // Choosing tilt end hides the pan start arrow shown before, so only the current
                // limit's arrow is visible.
                v.Call("PTZLimitArrowStartEnd tiltend");
                v.Shows("PanLimitStartArea", "Visibility=Collapsed");
                v.Shows("TiltLimitEndArea", "Visibility=Visible");
                v.Shows("PTZLimitEndTxtArea", "Visibility=Visible");
                v.Call("PTZLimitArrowStartEnd exit");
                v.Shows("TiltLimitEndArea", "Visibility=Collapsed");
                v.Shows("PTZLimitEndTxtArea", "Visibility=Collapsed");
            }
        }

        [Fact]
        public void ADeviceEventMarksTheLiveImageUntilThePageClearsIt()
        {
            using (Viewer v = new Viewer())
            {
                v.Live();
                v.Samples("VNPViewer", "Video");
                string before = v.Shows("LayoutRoot", "Children=");
                // The count is parsed from the 9 characters after "Children=" to the end of what
                // Shows returned. Nothing may follow the number.
                int children = int.Parse(before.Substring(before.IndexOf("Children=") + 9));
                v.Camera.SendEvent(21, 2);                                  // MOTION_DETECTION_START
                // Shows polls, so this waits for the event's mark to add exactly one child.
                // SetEventClear must then bring the count back to where it started.
                v.Shows("LayoutRoot", "Children=" + (children + 1));
                v.Call("SetEventClear");
                v.Shows("LayoutRoot", "Children=" + children);
            }
        }
    }
}
