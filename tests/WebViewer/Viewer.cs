using System;
using System.Text.RegularExpressions;
using System.Threading;
using Camera;
using Silverlight;
using Xunit;

namespace Tests.WebViewer
{
    // The WebViewer started by the host stand-in as the camera's page starts it (live mode, 320 x 240), and the camera
    // stand-in on a free port; the camera's log lines come among what the host prints.
    sealed class Viewer : IDisposable
    {
        /// <summary>
        /// The host runs the viewer as its page would. The model argument is passed on the page's
        /// query and is the viewer's only way to learn the camera model.
        /// </summary>
        public readonly HostSession Host;
        public readonly CameraStandIn Camera;
        public readonly CameraOptions Options;

        public Viewer(string profiles = "h264", string model = "SNP-3120", int temperature = 25)
        {
            Host = new HostSession("WebViewer", "http://127.0.0.1/", "model=" + model, "currentUserLevel=0", "userRightCtrl=0");
            Options = CameraOptions.Parse(new[] { "--vnp", "0", "--profiles", profiles, "--temperature", temperature.ToString() });
            Camera = new CameraStandIn(Options, HostHooks.Print);
            Camera.Start();
            // Mode and resolution are set before any LivePlay, as the page sets them.
            Host.Run("call ViewerControl.SetMode Monitoring", "call ViewerControl.SetResolution 320 240");
        }

        // LivePlay of a profile (video codec 7 H.264, 2 MJPEG; audio 17 µ-law, 0 none), up to the camera's first answer
        public void Live(int profile = 1, int videoCodec = 7, int audioCodec = 17)
        {
            // Taking start before the call limits the Wait to this LivePlay's request. Without it,
            // an earlier session's line would count.
            int start = Host.Lines.Count;
            Host.Run("call ViewerControl.LivePlay 127.0.0.1 " + Camera.VnpPort + " 320 240 " + profile + " " + videoCodec + " " + audioCodec + " admin admin");
            Wait("VNP MEDIA_REQUEST mode", start);
        }

        public string Call(string call) { return string.Join("\n", Host.Run("call ViewerControl." + call)); }

        // the first line from start on that starts with prefix, waited for
        public string Wait(string prefix, int start = 0) { return Host.WaitFor(prefix, start); }

        // what `show` prints of an element once it holds part (up to 20 s)
        public string Shows(string element, string part)
        {
            string shown = null;
            // This polls every 50 ms, about 400 tries. The value returned is the whole joined
            // output, so callers can check more of it.
            for (int waited = 0; waited < 20000; waited += 50, Thread.Sleep(50))
                if ((shown = string.Join("", Host.Run("show " + element))).Contains(part)) return shown;
            Assert.Fail(element + " never showed " + part + ": " + shown);
            return null;
        }

        // the samples of a kind (Video, Audio) a media element has had, once there are some (up to 20 s)
        public int Samples(string element, string kind)
        {
            int n = 0;
            // Only a count of zero is retried. Every show must print kind + "Samples=" and digits,
            // even before any sample, or int.Parse throws at once.
            for (int waited = 0; n == 0 && waited < 20000; waited += 50, Thread.Sleep(50))
                n = int.Parse(Regex.Match(string.Join("", Host.Run("show " + element)), kind + "Samples=(\\d+)").Groups[1].Value);
            Assert.True(n > 0, element + " had no " + kind + " samples");
            return n;
        }

        public void Dispose()
        {
            Host.Dispose();
            Camera.Stop();
        }
    }
}
