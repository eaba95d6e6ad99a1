/*
 * Completion token for multicast operations, recording which method ran and the remote endpoint
 * involved.
 */
using System.Net;
using System.Net.Sockets;

namespace EvtaFen.Network
{
    public class MulticastTransportCompletionParameters : TransportCompletionParameters
    {
        public MulticastTransportMethod Method;
        public IPEndPoint RemoteEndPoint;
    }
}
