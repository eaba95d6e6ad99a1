// Stand-in of the camera (a device): starts the sides it is given ports for, each on 127.0.0.1, and logs what they
// are asked. Tests start it in-process (port 0 takes a free port) and read the ports it took.
using System;
using System.Collections.Generic;

namespace Camera
{
    public class CameraOptions
    {
        public int? HttpPort;       // --http PORT: the web server (the widgets' downloads)
        public string ZipDir;       // --zip-dir DIR: the files POST /home/SlimPlayer.zip answers zipped
        public bool Mega;           // --mega: a MEGA-mode camera (SD backups as AVI)
        public int? RtspPort;       // --rtsp PORT: the RTSP server (rtsp://127.0.0.1:PORT/live)
        public string RtspAuth;     // --rtsp-auth USER:PASSWORD: RTSP requests need these Digest credentials
        public int? VnpPort;        // --vnp PORT: the VNP server (VNPClient's protocol)
        public string User = "admin", Password = "admin";   // --user NAME, --password WORD: the account VNP logs in with
        public int[] Profiles = { 7, 3, 2 };   // --profiles h264,mpeg4,mjpeg: the video codec of profile 1, 2, ...
        public int Temperature = 25;           // --temperature C: what its sensor reads
        public int Audio = 17;                 // --audio mulaw|alaw: the G.711 law of its VNP audio (CodecType)

        // null when the arguments are not understood
        public static CameraOptions Parse(string[] args)
        {
            CameraOptions o = new CameraOptions();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--http" && i + 1 < args.Length) o.HttpPort = int.Parse(args[++i]);
                else if (args[i] == "--zip-dir" && i + 1 < args.Length) o.ZipDir = args[++i];
                else if (args[i] == "--mega") o.Mega = true;
                else if (args[i] == "--rtsp" && i + 1 < args.Length) o.RtspPort = int.Parse(args[++i]);
                else if (args[i] == "--rtsp-auth" && i + 1 < args.Length) o.RtspAuth = args[++i];
                else if (args[i] == "--vnp" && i + 1 < args.Length) o.VnpPort = int.Parse(args[++i]);
                else if (args[i] == "--user" && i + 1 < args.Length) o.User = args[++i];
                else if (args[i] == "--password" && i + 1 < args.Length) o.Password = args[++i];
                else if (args[i] == "--temperature" && i + 1 < args.Length) o.Temperature = int.Parse(args[++i]);
                else if (args[i] == "--audio" && i + 1 < args.Length && (args[i + 1] == "mulaw" || args[i + 1] == "alaw")) o.Audio = args[++i] == "alaw" ? 16 : 17;
                else if (args[i] == "--profiles" && i + 1 < args.Length)
                {
                    string[] names = args[++i].Split(',');
                    o.Profiles = new int[names.Length];
                    for (int p = 0; p < names.Length; p++)
                    {
                        o.Profiles[p] = names[p] == "h264" ? 7 : names[p] == "mpeg4" ? 3 : names[p] == "mjpeg" ? 2 : 0;
                        if (o.Profiles[p] == 0) return null;
                    }
                }
                else return null;
            }
            return o;
        }
    }

    public sealed class CameraStandIn : IDisposable
    {
        readonly CameraOptions _options;
        readonly Action<string> _log;
        HttpSide _http;
        RtspSide _rtsp;
        VnpSide _vnp;

        public CameraStandIn(CameraOptions options, Action<string> log = null)
        {
            _options = options;
            _log = log ?? Console.WriteLine;
        }

        public int HttpPort { get { return _http.Port; } }
        public int RtspPort { get { return _rtsp.Port; } }

        public int VnpPort { get { return _vnp.Port; } }

        // A device event (VNPStreamer's EventType, alarm port) to every VNP client logged in.
        public void SendEvent(int type, int port) { _vnp.SendEvent(type, port); }

        public void Start()
        {
            if (_options.HttpPort != null)
            {
                _http = new HttpSide(_options.HttpPort.Value, _options, _log);
                _log("HTTP on http://127.0.0.1:" + _http.Port + "/");
            }
            if (_options.RtspPort != null)
            {
                _rtsp = new RtspSide(_options.RtspPort.Value, _options, _log);
                _log("RTSP on rtsp://127.0.0.1:" + _rtsp.Port + RtspSide.Resource);
            }
            if (_options.VnpPort != null)
            {
                _vnp = new VnpSide(_options.VnpPort.Value, _options, _log);
                _log("VNP on 127.0.0.1:" + _vnp.Port + " (user " + _options.User + ")");
            }
        }

        public void Stop()
        {
            if (_http != null) _http.Stop();
            if (_rtsp != null) _rtsp.Stop();
            if (_vnp != null) _vnp.Stop();
        }

        public void Dispose() { Stop(); }
    }
}
