// Stand-in of the camera (a device): `Camera [--http PORT] [--zip-dir DIR] [--mega]` serves on 127.0.0.1 until it is
// stopped (Ctrl+C). A port of 0 takes a free one; the ports taken are printed.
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
                Console.Error.WriteLine("usage: Camera [--http PORT] [--zip-dir DIR] [--mega]");
                return 2;
            }
            new CameraStandIn(options).Start();
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
