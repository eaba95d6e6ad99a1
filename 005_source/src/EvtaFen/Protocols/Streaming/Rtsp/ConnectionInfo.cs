/*
 * Holds bookkeeping for one RTSP connection: when it was created, when the last message went each
 * way, packet and byte counters, both endpoints and an id. The class only stores these values and
 * updates none of them itself, so the code that owns the connection must set them.
 */
using System;
using System.Net;

namespace EvtaFen.Protocols.Streaming.Rtsp
{


    public class ConnectionInfo
    {
        /// <summary>
        /// Set to local time at construction, not UTC.
        /// </summary>
        DateTime createionTime;
        DateTime lastReceivedMessage;
        DateTime lastSentMessage;

        int PacketsReceivedCount;
        int PacketsSentCount;
        /// <summary>
        /// The counters are 32-bit ints, so they hold totals only up to int.MaxValue.
        /// </summary>
        int BytesReceivedcount;
        int BytesSentcount;
        string connectionId;
        /// <summary>
        /// The endpoints and Id stay null until assigned.
        /// </summary>
        EndPoint remoteEndpoint;
        EndPoint localEndpoint;

        public ConnectionInfo()
        {
            // Goes through the properties, which write the same backing fields.
            CreationTime = DateTime.Now;
            // DateTime.MinValue in either last-message field means no message has been recorded
            // yet.
            this.LastReceivedMessage = DateTime.MinValue;
            this.LastSentMessage = DateTime.MinValue;
            this.PacketsReceived = 0;
            this.PacketsSent = 0;
            this.BytesReceived = 0;
            this.BytesSent = 0;
        }

        public DateTime CreationTime
        {
            get {
                return createionTime;
            }
            set {
                createionTime = value;
            }
        }
        public DateTime LastReceivedMessage
        {
            get {
                return lastReceivedMessage;
            }
            set {
                this.lastReceivedMessage = value;
            }
        }
        public DateTime LastSentMessage
        {
            get {
                return lastSentMessage;
            }
            set {
                this.lastSentMessage = value;
            }
        }
        public int PacketsReceived
        {
            get {
                return this.PacketsReceivedCount;
            }
            set {
                this.PacketsReceivedCount = value;
            }
        }
        public int PacketsSent
        {
            get {
                return PacketsSentCount;
            }
            set {
                this.PacketsSentCount = value;
            }
        }
        public int BytesReceived
        {
            get {
                return BytesReceivedcount;
            }
            set {
                this.BytesReceivedcount = value;
            }
        }
        public int BytesSent
        {
            get {
                return this.BytesSentcount;
            }
            set {
                this.BytesSentcount = value;
            }
        }
        public EndPoint RemoteEndpoint
        {
            get {
                return this.remoteEndpoint;
            }
            set {
                this.remoteEndpoint = value;
            }
        }
        public EndPoint LocalEndpoint
        {
            get {
                return this.localEndpoint;
            }
            set {
                this.localEndpoint = value;
            }
        }

        public string Id
        {
            get {
                return connectionId;
            }
            set {
                this.connectionId = value;
            }
        }
    }
}
