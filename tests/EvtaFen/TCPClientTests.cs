/*
 * Drives the network TCPClient against a loopback TcpListener on a port the system picks, checking
 * a full exchange and a refused connect. The first test connects, accepts the socket on the server
 * side, starts the receive chain and sends bytes in both directions. It then shuts the server down
 * and expects the close to arrive as a zero-byte receive followed by the disconnect event. Events
 * raised on the client's own threads reach the test through wait handles. The second test finds a
 * port with nothing listening by starting and stopping a listener.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using EvtaFen.Network;
using Xunit;

namespace Tests.EvtaFen
{
    public class TCPClientTests
    {
        [Fact]
        public void ExchangesBytesAndReportsTheServerClosingAsZeroBytes()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                // Port 0 in the constructor lets the system choose a free port, and the real one
                // is read back from the bound endpoint.
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                List<int> received = new List<int>();
                byte[] firstReceived = null;
                AutoResetEvent receive = new AutoResetEvent(false);
                ManualResetEvent disconnect = new ManualResetEvent(false);

                TCPClient client = new TCPClient(AddressFamily.InterNetwork, true, 255, 65535);
                client.OnReceive += (sender, parameters) =>
                {
                    // The handler runs on the client's receive thread while the test reads the
                    // list after waiting, so both sides lock it. Only the first buffer is copied,
                    // so the later zero-byte report cannot overwrite it.
                    lock (received)
                    {
                        received.Add(parameters.Buffer.Count);
                        if (firstReceived == null)
                            firstReceived = parameters.Buffer.ToArray();
                    }
                    receive.Set();
                };
                client.OnDisconnect += (sender, parameters) => disconnect.Set();

                Assert.True(client.Connect(new DnsEndPoint("127.0.0.1", port), true));
                Assert.True(client.IsConnected);
                using (Socket server = listener.AcceptSocket())
                {
                    client.StartReceiveChain();
                    Assert.NotEqual(AsyncResult.Error, client.Send(new byte[] { 1, 2, 3 }));
                    byte[] got = new byte[3];
                    int n = 0;
                    // Receive can return fewer bytes than asked, so the loop keeps reading into
                    // the rest of the buffer until all three have come.
                    while (n < 3)
                        n += server.Receive(got, n, 3 - n, SocketFlags.None);
                    Assert.Equal(new byte[] { 1, 2, 3 }, got);

                    server.Send(new byte[] { 9, 8, 7, 6 });
                    Assert.True(receive.WaitOne(5000));
                    Assert.Equal(new byte[] { 9, 8, 7, 6 }, firstReceived);

                    // Shutting down both directions makes the client's next read end with zero
                    // bytes. The test expects that as a receive of count 0 and then the disconnect
                    // event, so the list of counts becomes {4, 0}.
                    server.Shutdown(SocketShutdown.Both);
                }
                Assert.True(disconnect.WaitOne(5000));
                lock (received)
                    Assert.Equal(new[] { 4, 0 }, received.ToArray());
                Assert.False(client.IsConnected);
                // After the disconnect, a send reports Error.
                Assert.Equal(AsyncResult.Error, client.Send(new byte[] { 1 }));
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void ARefusedConnectionReportsTheErrorAndStaysUnconnected()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Stopping the listener right after reading its port leaves a port with nothing
            // listening, so the connect below is refused.
            listener.Stop();

            SocketError error = SocketError.Success;
            TCPClient client = new TCPClient();
            client.OnError += (sender, e) => error = e;

            Assert.False(client.Connect("127.0.0.1", port, true));
            Assert.False(client.IsConnected);
            Assert.Equal(SocketError.ConnectionRefused, error);
        }
    }
}
