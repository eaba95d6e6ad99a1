// Stand-in of the camera (a device): what its HTTP, RTSP and VNP servers share, a listener on 127.0.0.1 (port 0 takes
// a free one) that serves each connection it accepts on a thread of its own until it is stopped.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Camera
{
    abstract class TcpSide
    {
        readonly TcpListener _listener;
        readonly string _name;
        protected readonly CameraOptions _options;
        protected readonly Action<string> _log;

        protected TcpSide(int port, CameraOptions options, Action<string> log, string name)
        {
            _options = options;
            _log = log;
            _name = name;
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            new Thread(Accept) { IsBackground = true, Name = "camera " + name }.Start();
        }

        public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

        public virtual void Stop() { _listener.Stop(); }

        protected abstract void Serve(TcpClient client);

        void Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); }
                catch (SocketException) { return; }
                catch (ObjectDisposedException) { return; }
                catch (InvalidOperationException) { return; }
                new Thread(() => Serve(client)) { IsBackground = true, Name = "camera " + _name + " connection" }.Start();
            }
        }
    }
}
