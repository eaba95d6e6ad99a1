/*
 * Delegates and enums for the network transport: completion and socket-error callbacks, the
 * outcome of an async call, connection state and the kind of operation.
 */
using System.Net.Sockets;

namespace EvtaFen.Network
{
    public delegate void NetworkOperationCompleteArgs(object sender, TransportCompletionParameters parameters);
    public delegate void OnError(object sender, SocketError error);

    public enum AsyncResult
    {
        Error,
        IoPending,
        IoReturned
    }

    public enum State
    {
        None,
        Connected,
        Disconnected,
        Error
    }

    public enum Mode
    {
        Connect,
        Receive,
        Send,
        IsConnectedCheck
    }
}
