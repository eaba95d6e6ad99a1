/*
 * Runs VNPClient against the CameraStandIn through CameraAndClient, with one test for each job:
 * live streaming, login, PTZ, presets, tours, area zoom, talk, playback, profile changes,
 * temperature, events, firmware upload and disconnects. Each test starts a fresh camera and
 * client, makes client calls, and waits for the matching lines on either side. Several tests take
 * a session number or a frame count from the end of a camera line and check the client's lines
 * against it. All tests share the VNP collection, so none of them run in parallel.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using SELRELIA.DRAMEREL.VNPStreamer;
using Xunit;

namespace Tests.VNP
{
    // VNPClient against the camera stand-in, each job as the WebViewer calls it. The frame buffers are global: one at a time.
    [Collection("VNP")]
    public class VNPClientTests
    {
        [Fact]
        public void LiveBringsVideoAndAudioFramesAndTheHeartbeatIsAnswered()
        {
            using (CameraAndClient c = new CameraAndClient())
            {
                c.Live();
                // The first frame the client completes must be a key frame.
                string first = c.ClientSays("video");
                Assert.StartsWith("video H264 MPEG_IVOP", first);
                Assert.EndsWith(" 000000016742001E", first);                // SPS first
                c.ClientSays("video H264 MPEG_PVOP");
                c.ClientSays("audio 400");
                // The camera logs the heartbeat it receives, showing the client keeps session 1
                // alive while streaming.
                c.CameraSays("VNP HEARTBEAT session 1");
                Assert.False(c.ClientSaid("disconnected"));
            }
        }

        [Fact]
        public void AWrongPasswordIsAnsweredWithACode()
        {
            using (CameraAndClient c = new CameraAndClient())
            {
                c.Live(1, "wrong");
                Assert.Equal("response CMD_LOGIN 1102", c.ClientSays("response"));
                // The camera side logs the login as refused.
                Assert.Contains("refused", c.CameraSays("VNP LOGIN admin"));
            }
        }

        [Fact]
        public void PtzMovesStopsAndFocuses()
        {
            using (CameraAndClient c = new CameraAndClient())
            {
                c.Started();
                c.Client.PtzUpLeft(3);
                // CameraSays finds each line wherever it is, so these checks do not depend on the
                // order in which the camera logs the three commands.
                c.Client.PtzStop(0);
                c.Client.SetFocusFar(2);
                c.CameraSays("VNP PTZ UP_LEFT 3");
                c.CameraSays("VNP PTZ STOP 0");
                c.CameraSays("VNP PTZ FOCUS_FAR 2");
            }
        }

        [Fact]
        public void PresetsAreAddedListedMovedToAndDeleted()
        {
            using (CameraAndClient c = new CameraAndClient())
            {
                c.Started();
                c.Client.SetAreaZoom(1000, 2000, 300, 1);
                // The area zoom is answered with mode 4 and the position. AddPreset then stores
                // the current position under the given number and name.
                c.ClientSays("areazoom 4 1000 2000 300");
                c.Client.AddPreset(1, "Door");
                c.Client.SetAreaZoom(5, 6, 7, 1);
                c.ClientSays("areazoom 4 5 6 7");
                c.Client.AddPreset(2, "Gate");
                c.Client.GetPresetList();
                // The list gives number:name pairs, each ending with a comma.
                Assert.Equal("presets 1:Door,2:Gate,", c.ClientSays("presets"));
                c.Client.MovePreset(1, "Door");
                c.Client.SendGetAreaZoomPositionRequest();
                // After MovePreset(1), the position request answers with mode 1 and Door's saved
                // coordinates, not those of the last area zoom.
                c.ClientSays("areazoom 1 1000 2000 300");
                c.Client.DeletePreset(1, "Door");
                c.Client.GetPresetList();
                // After Door is deleted, only Gate is left.
                c.ClientSays("presets 2:Gate,");
            }
        }

        [Fact]
        public void ToursStartAndStop()
        {
            using (CameraAndClient c = new CameraAndClient())
            {
                c.Started();
                // The six calls go out back to back, and each tour's start and stop are then
                // looked for among the camera's lines.
                c.Client.StartAutoPan();
                c.Client.StopAutoPan();
                c.Client.StartScan();
                c.Client.StopScan();
                c.Client.StartPattern();
                c.Client.StopPattern();
                foreach (string tour in new[] { "AUTOPAN", "SCAN", "PATTERN" })
                {
                    c.CameraSays("VNP " + tour + " START");
                    c.CameraSays("VNP " + tour + " STOP");
                }
            }
        }

        [Fact]
        public void AreaZoomMovesToDegreesAndTellsItsPosition()
        {
            using (CameraAndClient c = new CameraAndClient())
            {
                c.Started();
                c.Client.SetAreaZoom(90, 10, 0x8010, 0);                   // pan 90°, tilt 10°: camera units
                // The answer comes in the camera's own units. Its zoom of 16 becomes 32 after the
                // doubling area zoom below.
                Assert.Equal("areazoom 4 9600 1333 16", c.ClientSays("areazoom"));
                c.Client.SetAreaZoom2(100, 0, 420, 240, 640, 480, 320, 240); // half the screen's width: zoom x2
                c.Client.SendGetAreaZoomPositionRequest();
                c.ClientSays("areazoom 1 9600 1333 32");
            }
        }

        [Fact]
        public void TalkPacketsGoInTheTalkSession()
        {
            using (CameraAndClient c = new CameraAndClient())
            {
                c.Started();
                c.Client.CreateTalkSession();
                // [^1] takes the session number, which is the last word of the camera's line.
                string session = c.CameraSays("talk: media session").Split(' ')[^1];
                // Waiting for the preset answer makes the talk packet go out only after the client
                // has had the talk session's reply.
                c.Client.GetPresetList();                                   // answered after the talk session's
                c.ClientSays("presets");
                c.Client.SendTalkPacket(new byte[160]);
                // The packet must arrive in the media session that the camera announced for talk.
                Assert.EndsWith("VNP TALK 160 bytes, media session " + session, c.CameraSays("VNP TALK"));
                c.Client.ReleaseTalkSession();
                c.CameraSays("VNP talk socket of session 1 closed");
            }
        }

        // struct tm: sec, min, hour, mday, mon (0-11), year (from 1900), wday, yday, isdst
        static byte[] Tm(int year, int month, int day, int hour, int minute, int second)
        {
            // 36 bytes hold the nine 4-byte ints of struct tm. Only the first six are written,
            // leaving wday, yday and isdst at 0. For example, Tm(2026, 1, 2, 3, 4, 5) stores 5, 4,
            // 3, 2, 0, 126.
            byte[] tm = new byte[36];
            // BlockCopy copies the 24 bytes of the six ints in the machine's byte order.
            Buffer.BlockCopy(new[] { second, minute, hour, day, month - 1, year - 1900 }, 0, tm, 0, 24);
            return tm;
        }

        [Fact]
        public void PlaybackPlaysFromTheStartTimeAndPauses()
        {
            using (CameraAndClient c = new CameraAndClient())
            {
                // Playback asks for 03:04:05 to 03:05:05 of that day. The first frame must be a
                // key frame stamped with the start time.
                c.Client.Start(48, "127.0.0.1", c.Port, Tm(2026, 1, 2, 3, 4, 5), Tm(2026, 1, 2, 3, 5, 5), 0, "admin", "admin");
                Assert.Contains("MPEG_IVOP 2026-01-02 03:04:05", c.ClientSays("video"));
                c.ClientSays("audio");
                c.Client.SearchPause();
                // The camera's line holds the number of frames sent as its third word from the
                // end. After the pause, the client must have completed exactly that many video
                // frames.
                string stopped = c.CameraSays("stopped after");
                c.ClientCountIs("video", int.Parse(stopped.Split(' ')[^3]));
                c.Client.SearchPlay();
                // After SearchPlay, the count has to reach two more than at the pause, showing
                // that frames flow again. The camera logs the play with the range's start time.
                c.ClientCountIs("video", int.Parse(stopped.Split(' ')[^3]) + 2);
                Assert.Contains("PLAY 2026-01-02T03:04:05", c.CameraSays("SEARCH_CONTROL PLAY"));
            }
        }

        [Fact]
        public void ChangeProfileSwitchesTheCodecAndMediaStopEndsTheFrames()
        {
            using (CameraAndClient c = new CameraAndClient())
            {
                c.Started();
                c.Client.ChangeProfile(1 | 2, 2);
                // Profile 2 switches the stream to MPEG4, whose key frame begins with the bytes
                // checked here.
                Assert.EndsWith(" 0000010000000120", c.ClientSays("video MPEG4 MPEG_IVOP"));   // VO, VOL first
                c.Client.ChangeProfile(1 | 2, 9);
                // Profile 9 is answered with a code instead of frames, and the following switch to
                // profile 3 still works.
                Assert.Equal("response CMD_MEDIA_REQUEST 1151", c.ClientSays("response"));
                c.Client.ChangeProfile(1 | 2, 3);
                c.ClientSays("video MJPEG MPEG_IVOP");
                c.Client.MediaStop();
                // The camera's line for profile 3 ends with its media session number, which is
                // used to find that session's close and stop lines.
                string session = c.CameraSays("profile 3 codec 2").Split(' ')[^1];
                c.CameraSays("VNP MEDIA_REQUEST close media session " + session);
                // The client's MJPEG count must come to the frame count that the camera logged
                // when it stopped that session.
                c.ClientCountIs("video MJPEG", int.Parse(c.CameraSays("media session " + session + " stopped after").Split(' ')[^3]));
                Assert.False(c.ClientSaid("disconnected"));
            }
        }

        [Fact]
        public void ACameraTooColdToStreamTellsItsTemperature()
        {
            // A temperature of -15 leaves the camera not streaming, and live play is answered with
            // a temperature report instead.
            using (CameraAndClient c = new CameraAndClient(-15))
            {
                c.Live();
                Assert.Equal("temperature 18500", c.ClientSays("temperature"));    // the answer to live play
                c.Client.SendProprietaryMsgRequest();
                // A second request brings a second, identical report.
                c.ClientCountIs("temperature 18500", 2);
                Assert.False(c.ClientSaid("video"));
            }
        }

        [Fact]
        public void DeviceEventsReachOnEventOccurred()
        {
            using (CameraAndClient c = new CameraAndClient())
            {
                c.Started();
                c.Camera.SendEvent((int)EventType.MOTION_DETECTION_START, 2);
                Assert.Equal("event MOTION_DETECTION_START 2", c.ClientSays("event"));
            }
        }

        [Fact]
        public void FirmwareUploadReportsProgressAndTheUpgrade()
        {
            using (CameraAndClient c = new CameraAndClient())
            {
                // Start with 8 and no profile opens the firmware session. The loop polls every 20
                // ms until the client reports the session ready to take the file.
                c.Client.Start(8, "127.0.0.1", c.Port, "admin", "admin");
                c.CameraSays("firmware: media session");
                while (!c.Client.IsFirmwareUpgradeSessionReady())
                    System.Threading.Thread.Sleep(20);
                string path = Path.GetTempFileName();
                File.WriteAllBytes(path, new byte[5000]);
                FileStream fs = File.OpenRead(path);
                // SendFirmwareFile runs on a pool thread so the test can watch the progress and
                // upgrade reports meanwhile. The task disposes the stream once the send returns.
                Task.Run(() => { using (fs) c.Client.SendFirmwareFile(fs); });
                // Progress reaches the file's full 5000 bytes before the download and upgrade
                // results.
                c.ClientSays("progress 5000");
                c.ClientSays("upgrade DOWNLOAD_OK");
                c.ClientSays("upgrade UPGRADE_OK APPLICATION");
                File.Delete(path);
            }
        }

        [Fact]
        public void StopClosesTheSessionsSockets()
        {
            using (CameraAndClient c = new CameraAndClient())
            {
                c.Started();
                // The client's own Stop closes the control and media sockets on the camera side
                // without raising OnDisconnected.
                c.Client.Stop();
                c.CameraSays("VNP session 1 closed");
                c.CameraSays("VNP media socket of session 1 closed");
                Assert.False(c.ClientSaid("disconnected"));
            }
        }

        [Fact]
        public void TheCameraGoingAwayRaisesOnDisconnected()
        {
            using (CameraAndClient c = new CameraAndClient())
            {
                c.Started();
                c.Camera.Stop();
                // Stopping the camera while it streams raises OnDisconnected with 1.
                Assert.Equal("disconnected 1", c.ClientSays("disconnected"));
            }
        }

        [Fact]
        public void TheCameraGoingAwayBeforeTheMediaIsPairedRaisesOnDisconnected()
        {
            using (CameraAndClient c = new CameraAndClient())
            {
                // After a refused login, no media is paired, and stopping the camera must still
                // raise OnDisconnected.
                c.Live(1, "wrong");
                c.ClientSays("response CMD_LOGIN");
                c.Camera.Stop();
                Assert.Equal("disconnected 1", c.ClientSays("disconnected"));
            }
        }

        [Fact]
        public void TheCameraGoingAwayEndsAFirmwareUpload()
        {
            using (CameraAndClient c = new CameraAndClient())
            {
                c.Client.Start(8, "127.0.0.1", c.Port, "admin", "admin");
                c.CameraSays("firmware: media session");
                while (!c.Client.IsFirmwareUpgradeSessionReady())
                    System.Threading.Thread.Sleep(20);
                string path = Path.GetTempFileName();
                // The file is 8192 × 400 = 3276800 bytes, and the camera is stopped after the
                // client's first progress report.
                File.WriteAllBytes(path, new byte[8192 * 400]);
                FileStream fs = File.OpenRead(path);
                Task upload = Task.Run(() => { using (fs) c.Client.SendFirmwareFile(fs); });
                c.ClientSays("progress");
                c.Camera.Stop();
                // The send must return within 20 seconds of the camera going away.
                Assert.True(upload.Wait(20000), "the upload still runs");
                File.Delete(path);
            }
        }
    }
}
