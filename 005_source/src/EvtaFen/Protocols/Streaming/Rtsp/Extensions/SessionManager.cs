using System;
using System.Net;
using System.Windows;
using EvtaFen.Network;

namespace EvtaFen.Protocols.Streaming.Rtsp.Extensions
{
    public class SessionManager
    {
        RtspPrimitives primitives;
        RtspSession UserSession;
        private TimeSpan _defaultWaitTimeout = TimeSpan.FromSeconds(10);
        public TimeSpan DefaultWaitTimeout
        {
            get { return _defaultWaitTimeout; }
            set { _defaultWaitTimeout = value; }
        }

        private TimeSpan _discover = TimeSpan.FromSeconds(10);
        private TimeSpan _setup = TimeSpan.FromSeconds(10);
        private TimeSpan _teardown = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Determines how long a session should wait for the server to respond before giving up.
        /// </summary>
        public TimeSpan DiscoverWaitReplyTimeout
        {
            get { return _discover; }
            set { _discover = value; }
        }

        /// <summary>
        /// Determines how long a session should wait for the server to respond before giving up.
        /// </summary>
        public TimeSpan SetupWaitReplyTimeout
        {
            get { return _setup; }
            set { _setup = value; }
        }
        /// <summary>
        /// Determines how long a session should wait for the server to respond before giving up.
        /// </summary>
        public TimeSpan TearDownWaitReplyTimeout
        {
            get { return _teardown; }
            set { _teardown = value; }
        }

        public SessionManager()
        {
        }


        /// <summary>
        /// Discovers the options on a rtsp server
        /// </summary>
        public RtspSession Discover(URL Url, EndPoint Proxy)
        {
            primitives = new RtspPrimitives();
            primitives.DefaultWaitTimeout = DefaultWaitTimeout;
            primitives.DiscoverWaitReplyTimeout = DiscoverWaitReplyTimeout;
            primitives.SetupWaitReplyTimeout = SetupWaitReplyTimeout;
            primitives.TearDownWaitReplyTimeout = TearDownWaitReplyTimeout;

            primitives.Configuration.RemoteEndpoint = Proxy;
            primitives.Configuration.RtspResourceUri = Url;


            if (!primitives.Open()) return null;

            var Result = primitives.Discover();
            if (Result == null) return null;

            UserSession = new RtspSession(Result, primitives);
            return UserSession;
        }


    }
}
