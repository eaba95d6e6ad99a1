using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Camera;
using EvtaFen.Network;
using TrackCodec = EvtaFen.Protocols.Streaming.Codec;
using EvtaFen.Protocols.Streaming.Rtp;
using EvtaFen.Protocols.Streaming.Rtsp;
using EvtaFen.Protocols.Streaming.Rtsp.Extensions;
using EvtaFen.Protocols.Streaming.Sdp;
using Xunit;

namespace Tests.EvtaFen
{
    public class RtspSessionTests
    {
        /// <summary>
        /// Parameter sets expected at the start of the first assembled video frame, compared as raw
        /// bytes.
        /// </summary>
        static readonly byte[] Sps = Convert.FromBase64String("Z0IAHvQWJyA="), Pps = Convert.FromBase64String("aM48gA==");

        /// <summary>
        /// Filled by the camera's log callback and read by Logged; both lock the list so lines can
        /// arrive while a test is checking them.
        /// </summary>
        readonly List<string> _log = new List<string>();

        CameraStandIn Camera(string auth = null)
        {
            // RtspPort 0 is passed in, and the tests connect to camera.RtspPort read after Start.
            // The first test passes credentials and expects its first DESCRIBE to be answered 401.
            CameraStandIn camera = new CameraStandIn(new CameraOptions { RtspPort = 0, RtspAuth = auth }, line => { lock (_log) _log.Add(line); });
            camera.Start();
            return camera;
        }

        bool Logged(string text)
        {
            lock (_log)
                return _log.Any(l => l.Contains(text));
        }

        static void Until(Func<bool> condition)
        {
            // SpinUntil returns false once five seconds pass without the condition holding, which
            // fails the test instead of hanging it.
            Assert.True(SpinWait.SpinUntil(condition, 5000));
        }

        static byte[] AnnexB(params byte[][] nals)
        {
            // Puts a three-byte 0 0 1 start code before each NAL unit and joins them, the form
            // GetAssembledFrame returns.
            return nals.SelectMany(n => new byte[] { 0, 0, 1 }.Concat(n)).ToArray();
        }

        [Fact]
        public void SimpleRtspOpensWithCredentialsPlaysVideoAndAudioKeepsAliveAndTearsDown()
        {
            using (CameraStandIn camera = Camera("admin:4321"))
            {
                // Keep-alives every 300 ms, sent both as RTCP receiver reports and as
                // GET_PARAMETER requests, are expected in the log below.
                SimpleRTSP rtsp = new SimpleRTSP { MinimumFrameAge = 200, KeepAliveFrequency = 300, KeepAliveType = KeepAliveType.RTCP | KeepAliveType.GETPARAMETER };
                List<(byte[] Data, double Pts)> frames = new List<(byte[], double)>();
                List<RTPPacket> audio = new List<RTPPacket>();
                // Both lists are locked on every write and read, since events can arrive while the
                // test thread inspects them.
                rtsp.OnVideoData += frame => { lock (frames) frames.Add((frame.GetAssembledFrame(), rtsp.GetVideoPT(frame))); };
                rtsp.OnAudioData += packet => { lock (audio) audio.Add(packet); };
                rtsp.SetCredentials("admin", "4321");

                Assert.True(rtsp.Open(new IPEndPoint(IPAddress.Loopback, camera.RtspPort), "/live"));
                // The described stream is H.264 at 176x144 with G.711 µ-law audio on an 8000 Hz
                // clock.
                Assert.Equal((VideoCodecs.H264, 176, 144, AudioCodecs.G711U, 8000.0), (rtsp.videoCodec, rtsp.videoWidth, rtsp.videoHeight, rtsp.audioCodec, rtsp.audioClock));
                // The first DESCRIBE, CSeq 1, is answered 401, yet Open has already returned true,
                // so the credentials set above carried the session through.
                Assert.True(Logged("DESCRIBE rtsp://127.0.0.1:" + camera.RtspPort + "/live CSeq 1: 401"));
                Assert.True(rtsp.Play());

                Until(() => { lock (frames) return frames.Count >= 3; });
                // Receiver reports are expected on interleaved channels 1 and 3, one per track.
                Until(() => Logged("GET_PARAMETER") && Logged("RTCP RR on channel 1") && Logged("RTCP RR on channel 3"));
                lock (frames)
                {
                    // The first frame starts with start code, SPS, start code, PPS, start code and
                    // the IDR header byte 0x65, and Take(22) must cover exactly these. Its total
                    // length, three start codes plus both parameter sets plus 3000, makes the IDR
                    // NAL unit 3000 bytes including that header byte.
                    Assert.Equal(AnnexB(Sps, Pps, new byte[] { 0x65 }), frames[0].Data.Take(22));
                    Assert.Equal(3 * 3 + Sps.Length + Pps.Length + 3000, frames[0].Data.Length);
                    // Later frames begin directly with a non-IDR slice header byte 0x41, with no
                    // parameter sets in front.
                    Assert.Equal(new byte[] { 0, 0, 1, 0x41 }, frames[1].Data.Take(4));
                    // Consecutive video frames are 0.1 s apart in presentation time.
                    Assert.Equal(0.1, frames[2].Pts - frames[1].Pts, 3);
                }
                lock (audio)
                    Assert.True(audio.Count >= 5 && audio.All(p => p.PayloadType == 0 && p.DataSize == 160));

                Assert.True(rtsp.Close());
                // The TEARDOWN URL carries a trailing slash after the path.
                Assert.True(Logged("TEARDOWN rtsp://127.0.0.1:" + camera.RtspPort + "/live/ CSeq"));
            }
        }

        [Fact]
        public void SessionManagerSetsUpPlaysPausesAndSeeksSubStreams()
        {
            using (CameraStandIn camera = Camera())
            {
                string url = "rtsp://127.0.0.1:" + camera.RtspPort + "/live";
                RtspSession session = new SessionManager().Discover(new URL(url), new IPEndPoint(IPAddress.Loopback, camera.RtspPort));
                Assert.NotNull(session);
                // SubStreams[0] is expected to be the video track and SubStreams[1] the audio
                // track.
                SubStream video = session.SubStreams[0], audio = session.SubStreams[1];
                Assert.Equal((TrackCodec.H264, TrackCodec.G711U, 176), (video.TrackInfo.MediaCapability.Codec, audio.TrackInfo.MediaCapability.Codec, video.TrackInfo.MediaCapability.h264Metrics.PixelWidth));
                List<RTPFrame> videoFrames = new List<RTPFrame>();
                video.OnFrameComplete += frame => { lock (videoFrames) videoFrames.Add((RTPFrame)frame); };
                audio.OnFrameComplete += frame => { };

                Assert.True(session.SetupSubStreams());
                // Setup assigns interleaved channels 0 and 2; the odd channels 1 and 3 are where
                // the first test expects RTCP.
                Assert.Equal((0, 2), (video.TrackInfo.ChannelID, audio.TrackInfo.ChannelID));
                Assert.True(session.PlayAggregatedSession());
                Assert.True(RtspSession.WaitForFrames(session.SubStreams, 3, TimeSpan.FromSeconds(5)));
                lock (videoFrames)
                    Assert.Equal(AnnexB(Sps, Pps).Concat(new byte[] { 0, 0, 1, 0x65 }), ((H264Frame)videoFrames[0]).GetAssembledFrame().Take(22));

                Assert.True(session.PauseAggregatedSession());
                // Audio's completed-frame count is taken after the aggregate pause. Playing only
                // the video track must leave it unchanged, which the assert after the wait checks.
                uint paused = audio.Configuration.TotalFramesComplete;
                Assert.True(video.Play());
                Assert.Equal(VcrStates.Play, video.State);
                // The per-track control URL is the session URL plus /trackID=1, and that track's
                // PLAY after the seek appears in the log as CSeq 9 with status 200.
                Assert.Equal(url + "/trackID=1", video.TrackInfo.MediaCapability.InfoHeader.Tracks.Single().Url.ToString());
                Assert.True(RtspSession.WaitForFrames(new[] { video }, 3, TimeSpan.FromSeconds(5)));
                Assert.Equal(paused, audio.Configuration.TotalFramesComplete);

                Assert.True(video.Pause());
                Assert.True(video.Seek(TimeSpan.FromSeconds(5)));
                Assert.True(Logged("PLAY " + url + "/trackID=1 CSeq 9: 200"));
                // Keep-alive and teardown both still succeed with the video track paused after its
                // seek.
                Assert.True(session.SendKeepAlive());
                Assert.True(session.TearDownSession());
                Assert.True(Logged("TEARDOWN " + url + "/ CSeq"));
                // the camera has no session now: resuming the paused track fails, and so does playing it afresh
                Assert.False(video.Play());
                Assert.False(video.Play());
                Assert.Equal(VcrStates.Error, video.State);
            }
        }

        [Fact]
        public void AResourceTheCameraHasNotIsRefused()
        {
            using (CameraStandIn camera = Camera())
            {
                IPEndPoint endpoint = new IPEndPoint(IPAddress.Loopback, camera.RtspPort);
                // An unknown path makes Discover return null, and makes SimpleRTSP.Open return
                // false with state ERROR. The camera logs 404 for that DESCRIBE, and Close still
                // runs after the failed open.
                Assert.Null(new SessionManager().Discover(new URL("rtsp://127.0.0.1:" + camera.RtspPort + "/nothing"), endpoint));

                SimpleRTSP rtsp = new SimpleRTSP();
                Assert.False(rtsp.Open(endpoint, "/nothing"));
                Assert.Equal(SimpleState.ERROR, rtsp.State);
                rtsp.Close();
                Assert.True(Logged("DESCRIBE rtsp://127.0.0.1:" + camera.RtspPort + "/nothing CSeq 1: 404"));
            }
        }

        [Theory]
        [InlineData("RTSP/1.0 461 Unsupported Transport")]
        [InlineData(null)]
        public void SimpleRtspOpenFailsAndCloseReturnsWhenSetupIsRefusedOrUnanswered(string setupAnswer)
        {
            // A minimal server on a free loopback port treats each received chunk as one request.
            // DESCRIBE gets an SDP with one audio track; SETUP gets the refusal line, or nothing
            // when setupAnswer is null; anything else gets 200 OK.
            TcpListener server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            string sdp = "v=0\r\ns=Camera\r\nm=audio 0 RTP/AVP 0\r\na=control:trackID=2\r\n";
            // Runs as a background thread, so it cannot keep the test process alive.
            new Thread(() =>
            {
                using (Socket s = server.AcceptSocket())
                try
                {
                    byte[] buffer = new byte[4096];
                    // Receive returns 0 when the client closes, which ends the loop; a reset
                    // raises SocketException, which is caught below.
                    for (int n; (n = s.Receive(buffer)) > 0; )
                    {
                        string request = System.Text.Encoding.ASCII.GetString(buffer, 0, n);
                        // The request's CSeq is echoed in every answer; a request without one
                        // yields an empty value.
                        string cseq = "CSeq: " + System.Text.RegularExpressions.Regex.Match(request, @"CSeq: *(\d+)").Groups[1].Value + "\r\n";
                        string answer = request.StartsWith("DESCRIBE") ? "RTSP/1.0 200 OK\r\n" + cseq + "Content-Type: application/sdp\r\nContent-Length: " + sdp.Length + "\r\n\r\n" + sdp
                            : request.StartsWith("SETUP") ? (setupAnswer == null ? null : setupAnswer + "\r\n" + cseq + "\r\n")
                            : "RTSP/1.0 200 OK\r\n" + cseq + "\r\n";
                        if (answer != null)
                            s.Send(System.Text.Encoding.ASCII.GetBytes(answer));
                    }
                }
                catch (SocketException)
                {
                }
            }) { IsBackground = true }.Start();

            SimpleRTSP rtsp = new SimpleRTSP();
            // Open must fail both when SETUP is refused and when it is never answered.
            Assert.False(rtsp.Open(new IPEndPoint(IPAddress.Loopback, ((IPEndPoint)server.LocalEndpoint).Port), "/live"));
            // Close runs on a task limited to five seconds, so a close blocked on the unanswered
            // session fails the test rather than hanging it.
            Assert.True(System.Threading.Tasks.Task.Run(() => rtsp.Close()).Wait(5000));
            server.Stop();
        }

        static RTPPacket Packet(uint sequence, bool marker, params byte[] payload)
        {
            // Builds a packet, serializes it and parses it back, so every test packet passes
            // through the RTP byte layout. All packets share timestamp 9000 and payload type 96.
            return new RTPPacket(new RTPPacket { SequenceNumber = sequence, Timestamp = 9000, Marker = marker, PayloadType = 96, DataPointer = payload }.ToByteArray());
        }

        [Fact]
        public void H264FrameJoinsSingleNalStapAAndFuAIntoAnAccessUnit()
        {
            byte[] sei = { 0x06, 0x05, 0x01, 0x11 }, idr = { 0x65, 0x88, 0x84, 0x21, 0x43, 0x55 };
            // 0x18 marks a STAP-A holding SPS and PPS, each behind a 16-bit length. 0x7c starts
            // FU-A fragments whose headers 0x85, 0x05 and 0x45 mark the start, middle and end of a
            // type 5 NAL unit. The rebuilt header joins the top three bits of 0x7c with type 5 to
            // give 0x65, and the fragment bytes follow it, which yields idr.
            List<RTPPacket> packets = new List<RTPPacket>
            {
                Packet(10, false, new byte[] { 0x18, 0, (byte)Sps.Length }.Concat(Sps).Concat(new byte[] { 0, (byte)Pps.Length }).Concat(Pps).ToArray()),
                Packet(11, false, sei),
                Packet(12, false, 0x7c, 0x85, 0x88, 0x84),
                Packet(13, false, 0x7c, 0x05, 0x21),
                Packet(14, true, 0x7c, 0x45, 0x43, 0x55),
            };

            H264Frame frame = new H264Frame { HasDuplicateMarkers = false };
            int completed = 0;
            frame.OnFrameComplete += f => completed++;
            // Packets arrive out of order and without sequence 13, so the frame stays incomplete
            // despite holding the marker packet. Adding 13 completes it, fires OnFrameComplete
            // once and gives 10 as the lowest sequence number.
            foreach (int i in new[] { 0, 1, 2, 4 })
                frame.AddPacket(packets[i]);
            Assert.False(frame.FrameComplete);
            frame.AddPacket(packets[3]);
            Assert.Equal((true, 1, 9000u, 10u), (frame.FrameComplete, completed, frame.Timestamp, frame.LowestSequenceNumber));

            // the STAP-A's NAL units end with the zero bytes left of its buffer
            List<byte[]> nals = new List<byte[]>();
            byte[] b = frame.GetAssembledFrame();
            // Splits the assembled frame at each 0 0 1 start code: start skips the first code,
            // FirstOrDefault falls back to b.Length for the last unit, and trailing zeros are
            // trimmed from each unit before comparing.
            for (int start = 3, next; start < b.Length; start = next + 3)
            {
                next = Enumerable.Range(start, b.Length - start).FirstOrDefault(i => i + 2 < b.Length && b[i] == 0 && b[i + 1] == 0 && b[i + 2] == 1, b.Length);
                nals.Add(b.Skip(start).Take(next - start).Reverse().SkipWhile(x => x == 0).Reverse().ToArray());
            }
            Assert.Equal(new[] { Sps, Pps, sei, idr }, nals);
            Assert.Equal(new byte[] { 0, 0, 1 }, b.Take(3));
        }

        [Fact]
        public void MediaParserReadsATrackWithoutATrackIdAttribute()
        {
            SDPMessage sdp = new SDPMessage();
            // The rtpmap line supplies both the codec name and the 90000 Hz clock checked after
            // parsing.
            Assert.True(sdp.Parse("v=0\r\ns=Camera\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\na=control:trackID=1\r\n"));
            RtspTrackInfo track = new RtspTrackInfo { mediaAttribute = sdp.FindMedia("video") };
            MediaParser.ParseMedia(track);
            Assert.Equal((TrackCodec.H264, 90000.0), (track.MediaCapability.Codec, track.MediaCapability.ClockResolution));
        }

        [Fact]
        public void ExtendedSequenceNumberCountsWrapsAndFlagsLatePackets()
        {
            ExtendedSequenceNumber sequence = new ExtendedSequenceNumber();
            // The 16-bit value wraps from 65535 to 0, the extended number keeps counting to 65536
            // and 65537, and one wrap is recorded.
            Assert.Equal(new uint[] { 65534, 65535, 65536, 65537 }, new ushort[] { 65534, 65535, 0, 1 }.Select(s => sequence.GetNextSequenceNumber(s)));
            Assert.Equal((1u, SequenceState.SEQUENCE_OK), (sequence.WrapArounds, sequence.GetState()));
            // 65533 arrives after 65537, so the state turns misordered and no new wrap is counted.
            sequence.GetNextSequenceNumber(65533);
            Assert.Equal((1u, SequenceState.SEQUENCE_MISORDERED), (sequence.WrapArounds, sequence.GetState()));
        }

        [Fact]
        public void UdpMulticastAnySourceJoinsAGroupAndReceivesWhatIsSentToIt()
        {
            int port;
            // Binding a probe socket to port 0 yields a free port number, which is released when
            // the probe is disposed and then reused for the group.
            using (Socket probe = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                probe.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                port = ((IPEndPoint)probe.LocalEndPoint).Port;
            }
            IPAddress group = IPAddress.Parse("239.255.10.10");
            List<string> received = new List<string>();
            ManualResetEvent joined = new ManualResetEvent(false);

            using (UdpMulticastAnySource multicast = new UdpMulticastAnySource(group, port) { LoopMessagesToLocal = true })
            using (Socket sender = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                multicast.OnJoin += source => joined.Set();
                multicast.OnReceive += (source, p) => { lock (received) received.Add(System.Text.Encoding.ASCII.GetString(p.Buffer.Array, p.Buffer.Offset, p.Buffer.Count)); };
                // Sending before Join returns false.
                Assert.False(multicast.Send(new byte[] { 1 }));
                // Join raises OnJoin, and the test waits for that before starting the receive
                // chain.
                Assert.True(multicast.Join());
                Assert.True(joined.WaitOne(5000));
                Assert.True(multicast.StartReceiveChain());

                // The outside sender routes multicast through the loopback interface, and
                // LoopMessagesToLocal lets the receiver hear its own send too.
                sender.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.Loopback.GetAddressBytes());
                sender.SendTo(System.Text.Encoding.ASCII.GetBytes("from outside"), new IPEndPoint(group, port));
                Assert.True(multicast.Send(System.Text.Encoding.ASCII.GetBytes("from itself")));
                Until(() => { lock (received) return received.Count == 2; });
                lock (received)
                    Assert.Equal(new[] { "from itself", "from outside" }, received.OrderBy(s => s));
            }
        }
    }
}
