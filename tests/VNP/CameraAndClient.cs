/*
 * Pairs a CameraStandIn on a free VNP port with a VNPClient, turning what each side reports into
 * text lines kept in two locked lists. Each client event becomes one line; for video, that line
 * holds the codec, frame type, frame time and the frame's first 8 bytes in hex. The camera hands
 * its own lines to the callback given in the constructor. The query methods search these lists.
 * The waiting ones block on a list's monitor until a matching line arrives or 15 seconds pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Camera;
using SELRELIA.DRAMEREL.VNPStreamer;
using Xunit;

namespace Tests.VNP
{
    // The camera stand-in on a free port with a VNPClient on it; what each side reports, one line each.
    sealed class CameraAndClient : IDisposable
    {
        public readonly CameraStandIn Camera;
        public readonly VNPClient Client = new VNPClient();
        /// <summary>
        /// Both lists are filled from the camera's and the client's threads, and each list also
        /// serves as the monitor that Wait sleeps on.
        /// </summary>
        readonly List<string> _camera = new List<string>(), _client = new List<string>();

        public CameraAndClient(int temperature = 25, int audio = 17)
        {
            // Port 0 lets the camera take a free port, which is read back through Port.
            Camera = new CameraStandIn(new CameraOptions { VnpPort = 0, Temperature = temperature, Audio = audio }, line => Add(_camera, line));
            Camera.Start();
            Client.OnVideoFrameCompleted += (h, frame) =>
            {
                int y, mo, d, hh, mi, s;
                MediaVideoHeader.GetFrameTime(h, out y, out mo, out d, out hh, out mi, out s);
                // The hex of the first 8 bytes shows how the frame begins, so tests can check
                // which header leads a key frame.
                Add(_client, string.Format("video {0} {1} {2}-{3:00}-{4:00} {5:00}:{6:00}:{7:00} {8}", MediaVideoHeader.GetCodecType(h),
                    MediaVideoHeader.GetFrameType(h), y, mo, d, hh, mi, s, Convert.ToHexString(frame, 0, 8)));
            };
            Client.OnAudioFrameCompleted += (h, frame) => Add(_client, "audio " + frame.Length);
            Client.OnCommandResponsed += (command, code) => Add(_client, "response " + command + " " + code.ToString("x"));
            Client.OnPresetListReceived += list => Add(_client, "presets " + list);
            Client.OnAreazoomPositionReceived += (mode, x, y, zoom) => Add(_client, "areazoom " + mode + " " + x + " " + y + " " + zoom);
            Client.OnTemperatureReceived += t => Add(_client, "temperature " + t);
            Client.OnEventOccurred += (type, port) => Add(_client, "event " + type + " " + port);
            Client.OnDownloadProgressed += size => Add(_client, "progress " + size);
            Client.OnFirmwareUpgradeResponse += (message, type) => Add(_client, "upgrade " + message + " " + type);
            Client.OnDisconnected += mode => Add(_client, "disconnected " + mode);
        }

        public int Port { get { return Camera.VnpPort; } }

        // Live video and audio of a profile, as the WebViewer starts it.
        public void Live(int profile = 1, string password = "admin")
        {
            // The first argument combines flags 1 and 2. The user name is always admin, and only
            // the password varies.
            Client.Start(1 | 2, "127.0.0.1", Port, profile, "admin", password);
        }

        // Live, up to the first video frame.
        public void Started()
        {
            Live();
            // Blocks until the client reports its first video frame, so the commands that follow
            // go to a session that is already streaming.
            ClientSays("video");
        }

        static void Add(List<string> lines, string line)
        {
            lock (lines)
            {
                lines.Add(line);
                // PulseAll wakes any Wait blocked on this list so it rechecks its condition with
                // the new line.
                Monitor.PulseAll(lines);
            }
        }

        // The first line holding part, waited for.
        public string CameraSays(string part) { return Wait(_camera, () => _camera.FirstOrDefault(l => l.Contains(part)), part); }

        /// <summary>
        /// Like CameraSays, this finds the first matching line ever reported, not only lines added
        /// since the last call.
        /// </summary>
        public string ClientSays(string part) { return Wait(_client, () => _client.FirstOrDefault(l => l.Contains(part)), part); }

        public bool ClientSaid(string part) { lock (_client) return _client.Any(l => l.Contains(part)); }

        public int ClientCount(string part) { lock (_client) return _client.Count(l => l.Contains(part)); }

        public void ClientCountIs(string part, int count)
        {
            // Waits until the count is exactly the number asked for. A count that has already gone
            // past it keeps waiting until the deadline fails the test.
            Wait(_client, () => _client.Count(l => l.Contains(part)) == count ? part : null, count + " x " + part);
        }

        static string Wait(List<string> lines, Func<string> found, string what)
        {
            DateTime end = DateTime.Now.AddSeconds(15);
            lock (lines)
            {
                string line;
                while ((line = found()) == null)
                {
                    if (DateTime.Now > end)
                        Assert.Fail("not seen: " + what + " in\n" + string.Join("\n", lines.Where(l => !l.StartsWith("video") && !l.StartsWith("audio"))));
                    // Monitor.Wait gives up the lock so Add can append. The 100 ms limit makes the
                    // loop recheck the deadline even when no line comes.
                    Monitor.Wait(lines, 100);
                }
                return line;
            }
        }

        public void Dispose()
        {
            Client.Stop();
            Camera.Stop();
        }
    }
}
