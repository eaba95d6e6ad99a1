// Stand-in of the Silverlight runtime (System.Net.Sockets.UdpAnySourceMulticastClient): a UDP socket that joins an
// any-source multicast group on the host's loopback interface (127.0.0.1) at a local port, sends to the group or to
// one address, and receives from the group. Each Begin… completes on a pool thread and calls its callback, never
// synchronously.
using System.Net;
using System.Threading.Tasks;

namespace System.Net.Sockets
{
    public class UdpAnySourceMulticastClient : IDisposable
    {
        readonly Socket _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        readonly IPAddress _groupAddress;
        readonly int _localPort;

        public UdpAnySourceMulticastClient(IPAddress groupAddress, int localPort)
        {
            _groupAddress = groupAddress;
            _localPort = localPort;
        }

        public bool MulticastLoopback
        {
            get { return _socket.MulticastLoopback; }
            set { _socket.MulticastLoopback = value; }
        }

        public int ReceiveBufferSize
        {
            get { return _socket.ReceiveBufferSize; }
            set { _socket.ReceiveBufferSize = value; }
        }

        public int SendBufferSize
        {
            get { return _socket.SendBufferSize; }
            set { _socket.SendBufferSize = value; }
        }

        /// <summary>
        /// No multicast policy check is made before joining in this stub, unlike Silverlight, which
        /// needs a policy announcement for the group before the join succeeds.
        /// </summary>
        public IAsyncResult BeginJoinGroup(AsyncCallback callback, object state)
        {
            return Complete(Task.Run(() =>
            {
                _socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                _socket.Bind(new IPEndPoint(IPAddress.Any, _localPort));
                _socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(_groupAddress, IPAddress.Loopback));
                _socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.Loopback.GetAddressBytes());
                return 0;
            }), callback, state);
        }

        public void EndJoinGroup(IAsyncResult result) { End(result); }

        public IAsyncResult BeginSendToGroup(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            return BeginSendTo(buffer, offset, count, new IPEndPoint(_groupAddress, _localPort), callback, state);
        }

        public void EndSendToGroup(IAsyncResult result) { End(result); }

        public IAsyncResult BeginSendTo(byte[] buffer, int offset, int count, IPEndPoint remoteEndPoint, AsyncCallback callback, object state)
        {
            return Complete(_socket.SendToAsync(new ArraySegment<byte>(buffer, offset, count), SocketFlags.None, remoteEndPoint), callback, state);
        }

        public void EndSendTo(IAsyncResult result) { End(result); }

        public IAsyncResult BeginReceiveFromGroup(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            return Complete(_socket.ReceiveFromAsync(new ArraySegment<byte>(buffer, offset, count), SocketFlags.None, new IPEndPoint(IPAddress.Any, 0)), callback, state);
        }

        public int EndReceiveFromGroup(IAsyncResult result, out IPEndPoint source)
        {
            SocketReceiveFromResult r = (SocketReceiveFromResult)End(result);
            source = (IPEndPoint)r.RemoteEndPoint;
            return r.ReceivedBytes;
        }

        public void Dispose() { _socket.Dispose(); }

        static IAsyncResult Complete<T>(Task<T> task, AsyncCallback callback, object state)
        {
            TaskCompletionSource<object> done = new TaskCompletionSource<object>(state);
            task.ContinueWith(t =>
            {
                if (t.IsFaulted) done.SetException(t.Exception.InnerExceptions);
                else if (t.IsCanceled) done.SetCanceled();
                else done.SetResult(t.Result);
                if (callback != null) callback(done.Task);
            });
            return done.Task;
        }

        static object End(IAsyncResult result) { return ((Task<object>)result).GetAwaiter().GetResult(); }
    }
}
