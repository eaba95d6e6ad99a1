/*
 * Common completion data for network operations: the data segment plus arrival and creation
 * timestamps.
 */
using System;

namespace EvtaFen.Network
{
    public class TransportCompletionParameters
    {
        public ArraySegment<byte> Buffer;
        public DateTime ArrivalTime;
        public DateTime CreationTime = new DateTime();
    }
}
