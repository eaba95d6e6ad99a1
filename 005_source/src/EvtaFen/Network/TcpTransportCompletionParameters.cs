/*
 * Completion token for TCP operations, recording which operation ran and the endpoint it used.
 */
using System.Net.Sockets;
using System.Net;

namespace EvtaFen.Network
{
    public class TcpTransportCompletionParameters : TransportCompletionParameters
    {
        public Mode Method;
        public EndPoint RemoteEndpoint;
    }
}
