// Stand-in of the camera (a device): `Camera [--http PORT] [--zip-dir DIR] [--mega] [--vnp PORT] [--user NAME]
// [--password WORD] [--profiles h264,mpeg4,mjpeg] [--temperature C] [--audio mulaw|alaw] [--rtsp PORT] [--rtsp-auth USER:PASSWORD]` serves on 127.0.0.1 until it is stopped (Ctrl+C).
// A port of 0 takes a free one; the ports taken are printed. A typed `event TYPE PORT` sends a VNP device event.
using System;
using System.Threading;

namespace Camera
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            CameraOptions options = CameraOptions.Parse(args);
            if (options == null)
            {
                Console.Error.WriteLine("usage: Camera [--http PORT] [--zip-dir DIR] [--mega] [--vnp PORT] [--user NAME] [--password WORD] [--profiles h264,mpeg4,mjpeg] [--temperature C] [--audio mulaw|alaw] [--rtsp PORT] [--rtsp-auth USER:PASSWORD]");
                return 2;
            }
            CameraStandIn camera = new CameraStandIn(options);
            camera.Start();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                int type, port;
                if (words.Length == 3 && words[0] == "event" && options.VnpPort != null && int.TryParse(words[1], out type) && int.TryParse(words[2], out port))
                    camera.SendEvent(type, port);
                else if (words.Length > 0)
                    Console.Error.WriteLine("commands: event TYPE PORT (with --vnp)");
            }
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
