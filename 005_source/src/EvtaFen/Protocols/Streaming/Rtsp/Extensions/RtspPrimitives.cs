/*
 * Drives an RTSP client session synchronously on top of an RTSPManager. Each request is built by
 * the manager and sent as a Transaction, and the caller blocks on WaitComplete or WaitAll with a
 * timeout before the transaction is removed. The usual order is Open, then Discover (DESCRIBE,
 * which fills SessionInfo and parses each track), then CreateSession (one interleaved SETUP per
 * sub-stream), then PLAY, PAUSE or GET_PARAMETER per track or aggregated, and finally
 * TearDownSession and Close. Manager events for disconnects, incoming requests, interleaved data
 * and log text are passed on to subscribers through events whose accessors update the delegate
 * fields with compare-and-swap.
 */
using System;
using System.Collections.Generic;
using EvtaFen.Network;
using System.Collections.ObjectModel;
using System.Windows; 

namespace EvtaFen.Protocols.Streaming.Rtsp.Extensions
{
    /// <summary>
    /// Settings shared with RtspPrimitives: Open reads the endpoint and resource URI, and
    /// CreateSession reads and advances the interleave channel counter.
    /// </summary>
    public class RtspConfiguration
    {
        public bool UseAggregation = false;
        /// <summary>
        /// Must be set before Open, which calls ToString on it; if it is left null, Open throws.
        /// </summary>
        public URL RtspResourceUri = null;
        public System.Net.EndPoint RemoteEndpoint = null;
        /// <summary>
        /// Channel number offered in the next interleaved SETUP. CreateSession advances it and
        /// never resets it, so a second CreateSession continues numbering where the first one
        /// stopped.
        /// </summary>
        public UInt32 NextInterleaveChannel = 0;

        public bool PauseAfterSetup = true;

        /// <summary>
        /// When true, each SETUP asks for an RTCP channel as well, and each track uses up two
        /// channel numbers instead of one.
        /// </summary>
        public bool UseRtcpInterleaveChannel = true;
    }
	public class RtspPrimitives 
	{
        public RtspConfiguration Configuration = new RtspConfiguration();

        private OnLog onLog;
        private OnInterLeaveData onInterleaveData;
        private RTSPManager.RequestReceivedCallback onRequestReceived;
        private NetworkOperationCompleteArgs onDisconnect;
        private OnInformationUpdateArgs onInformationUpdate;

        /// <summary>
        /// Each timeout bounds one blocking wait. Default covers PLAY, PAUSE and GET_PARAMETER,
        /// whether per track or aggregated.
        /// </summary>
        public TimeSpan DiscoverWaitReplyTimeout = TimeSpan.FromSeconds(10);
        public TimeSpan SetupWaitReplyTimeout = TimeSpan.FromSeconds(10);
        public TimeSpan DefaultWaitTimeout = TimeSpan.FromSeconds(10);
        public TimeSpan TearDownWaitReplyTimeout = TimeSpan.FromSeconds(10);

        
        /// <summary>
        /// Copied from the manager only after a DESCRIBE succeeds; it stays null until then.
        /// </summary>
        public SessionInformation SessionInfo;

        private RTSPManager rtspManager;
        private Queue<BaseMessage> asyncMessages = new Queue<BaseMessage>();

		/// <summary>
		/// Subscribes to the manager's events once per instance. Each handler forwards only when
		/// this object has a subscriber, so events that arrive with no subscriber are dropped.
		/// </summary>
		public RtspPrimitives()
		{
			rtspManager = new RTSPManager();
            rtspManager.OnResponseReceived +=new RTSPManager.ResponseReceivedCallback(
                rtspManager_OnResponseReceived);

            rtspManager.OnRequestReceived +=new RTSPManager.RequestReceivedCallback(
                rtspManager_OnRequestReceived);

            rtspManager.OnDisconnect +=new NetworkOperationCompleteArgs(
                rtspManager_OnDisconnect);

            rtspManager.OnInterleaveData +=new RTSPManager.InterleaveDataCallback(
                rtspManager_OnInterleaveData);


            rtspManager.OnLog +=new LogEventCallback(OnLogEvent);
        }
		/// <summary>
		/// Start runs even when Init returns false; the caller learns about a failed Init only from
		/// the return value.
		/// </summary>
		public bool Open()
        {

            bool b = rtspManager.Init(Configuration.RemoteEndpoint, Configuration.RtspResourceUri.ToString());
            
            rtspManager.Start();
            return b;
        }
		public void Close()
        {
           
            rtspManager.Stop();
    
        }

        /// <summary>
        /// Returns null when the DESCRIBE times out or gets no OK response. The reason goes out
        /// only through OnLog.
        /// </summary>
        public ReadOnlyCollection<RtspTrackInfo> Discover()
        {

            return DoDiscover();

        }
        void rtspManager_OnDisconnect(object sender, TransportCompletionParameters parameters)
        {
            if (onDisconnect != null)
                onDisconnect(this, parameters);

        }
        void rtspManager_OnResponseReceived(RTSPResponse response)
        {

        }
        /// <summary>
        /// The response is passed by ref so a subscriber can fill in the reply to a request from
        /// the server. With no subscriber, it stays as the manager supplied it.
        /// </summary>
        void rtspManager_OnRequestReceived(RTSPRequest request, ref RTSPResponse  response)
        {
            if (onRequestReceived != null)

            onRequestReceived(request, ref response);
        }
        void OnLogEvent(string eventInfo)
        {

            RaiseOnLog(eventInfo);

        }
        void rtspManager_OnInterleaveData(IEnumerable<InterleaveSlice> slices)
        {
            if (onInterleaveData != null)
                onInterleaveData(this,slices);
        }
        void RaiseOnLog(string eventInfo)
        {
            if (onLog != null)
                onLog(this, eventInfo);
        }
        private ReadOnlyCollection<RtspTrackInfo> DoDiscover()
        {
            RTSPDescribe describe = rtspManager.CreateDescribe();
            Transaction t = rtspManager.Send(describe);
            bool complete=t.WaitComplete(DiscoverWaitReplyTimeout );
            if (!complete)
            {

                RaiseOnLog("Discover Describe TIMEOUT");
                return null;
            }

            // Logs the server's response code when a reply arrived, so a refusal can be told apart
            // from a transaction that finished with no response.
            if (!t.IsResponseOk )
            {

                if (t.Response != null)
                {
                    RaiseOnLog(string.Format("Discover Describe following response was received {0}", t.Response.ResponseLine.ResponseCode));
                }
                else
                {
                    RaiseOnLog("Discover Describe incomplete");
                }
                return null;
            }

            // Only a transaction whose response was OK reaches this Remove call.
            rtspManager.Remove(t);

            SessionInfo = rtspManager.SessionInfo;

            // Parses each track's media description in place before the list is returned. The
            // returned list is the manager's own TrackInfoList.
            foreach (RtspTrackInfo ti in rtspManager.TrackInfoList )
            {

                MediaParser.ParseMedia(ti);
            }


            return rtspManager.TrackInfoList;
        }
		/// <summary>
		/// Sends one interleaved SETUP per sub-stream, one after another, and waits for each reply
		/// before sending the next. It returns false if any SETUP timed out or one was aborted.
		/// </summary>
		public bool CreateSession(IEnumerable <SubStream> SubStreams)
		{
            // Example: with NextInterleaveChannel at 0 and RTCP enabled, three tracks request
            // channels 0, 2 and 4, and the counter ends at 6.
            uint interleaveOffset=1;


            if (Configuration.UseRtcpInterleaveChannel)
                interleaveOffset = 2;

            bool complete=true;

            foreach (SubStream ss in SubStreams)
            {
                // A sub-stream that is not Off is skipped after the message box and uses no
                // channel number.
                if (ss.State != SubStreamState.Off)
                {
                    MessageBox.Show("Session SubStream must be stoped before Create Session is called");
                    continue;
                }

                RTSPSetup setup = rtspManager.CreateInterleaveSetup(ss.TrackInfo, Configuration.NextInterleaveChannel, Configuration.UseRtcpInterleaveChannel);
                RaiseOnLog(string.Format("RTSP Create Session Setup interleaved channel {0}, RTCP channel is set {1}", Configuration.NextInterleaveChannel, Configuration.UseRtcpInterleaveChannel));
                // The counter moves on before the SETUP is sent, so a SETUP that times out still
                // uses up its channel numbers.
                Configuration.NextInterleaveChannel += interleaveOffset;
                Transaction t = rtspManager.Send(setup);

                bool ok = t.WaitComplete(SetupWaitReplyTimeout);
                // An abort ends the whole loop at once. Tracks set up earlier in the loop keep the
                // ChannelID values already written.
                if (t.IsAborted == true)
                {
                    RaiseOnLog("Session is not created as Setup Transactions was aborted");
                    return false;
                }
                
                if (ok == true)
                {
                    Transport transport = t.Response.FindHeader(HeaderTypes.TRANSPORT) as Transport;
                    if (transport != null)
                    {
                        // The server may answer with a channel other than the one requested, so
                        // the first number of its Interleaved value becomes the track's ChannelID.
                        // For "2-3" that is 2, and a single "2" also gives 2. A value that is not
                        // a number from 0 to 255 makes Byte.Parse throw.
                        string[] s1 = transport.Interleaved.Split('-');
                        if (s1.Length > 0)
                        {
                            Byte ch = Byte.Parse(s1[0]);
                            ss.TrackInfo.ChannelID = ch;

                        }


                    }
                }
                else
                {
                    // A timeout marks the session as incomplete, but the remaining sub-streams are
                    // still set up.
                    complete = false;
                }
                rtspManager.Remove (t);
                
            }
            return complete;
		}
        public bool ExecuteSessionNonAggregate(MethodTypes Method, IEnumerable<SubStream> SubStreams)
        {
            return ExecuteSessionNonAggregate(Method, SubStreams, null);
        }
        /// <summary>
        /// Sends a separate PLAY or PAUSE for each sub-stream, then waits for all of them together
        /// under DefaultWaitTimeout. Any other method sends nothing for that sub-stream.
        /// </summary>
        public bool ExecuteSessionNonAggregate(MethodTypes Method, IEnumerable <SubStream> SubStreams,RangeParameters  RangeParameters)
        {
            BulkTransactions bt = new BulkTransactions();


            foreach (SubStream ss in SubStreams)
            {
                switch (Method)
                {
                    case MethodTypes.PLAY:
                        ss.Configuration.TotalFramesComplete = 0;
                        RTSPPlay play = rtspManager.CreatePlay ( ss.TrackInfo ,RangeParameters );
                        // Passing the track ties the transaction to it, so the RTP-Info from the
                        // reply can be stored on that track further down.
                        bt += rtspManager.Send(play, ss.TrackInfo);

                       
                        break;

                    case MethodTypes.PAUSE:
                        RTSPPause pause = rtspManager.CreatePause(ss.TrackInfo);
                        bt += rtspManager.Send(pause);

                        break;


                }


            }

            bool complete = bt.WaitAll (DefaultWaitTimeout);

            // Any non-OK response returns false before the bulk transactions are removed.
            if (!bt.AreResponsesOk)
                return false;

            if (Method == MethodTypes.PLAY)
            {
                if (complete)
                {
                    foreach (Transaction t in bt.Transactions)
                    {
                        if (t.Response != null)
                        {
                            // Stores the reply's RTP-Info header on the track, or null when the
                            // reply has none.
                            t.AssociatedTrack.MediaCapability.InfoHeader = t.Response.FindHeader(HeaderTypes.RTPINFO) as RTPInfo;
                        }

                    }

                }


            }
            rtspManager.Remove(bt);

            return complete;
        }
        /// <summary>
        /// The default range runs from zero to zero as an interval; CreatePlay receives 0 and 0
        /// seconds.
        /// </summary>
        public bool ExecuteAggregate(MethodTypes Method)
        {
            RangeParameters rp = new RangeParameters
            {
                FromTime = TimeSpan.Zero,
                ToTime = TimeSpan.Zero,
                RangeType = RangeDefinition.Interval
            };

            return ExecuteAggregate(Method, rp);
        }
        /// <summary>
        /// Sends one session-level request and waits up to DefaultWaitTimeout. The result is true
        /// only when the wait finished and the response was OK.
        /// </summary>
        public bool ExecuteAggregate(MethodTypes Method, RangeParameters RangeParameters)
        {
            bool complete = false;
            Transaction t = null;
            switch (Method)
            {
                case MethodTypes.PLAY:
                    RTSPPlay play;


                    // The range is passed as total seconds, a double, so fractions of a second are
                    // kept.
                    play = rtspManager.CreatePlay(RangeParameters.FromTime.TotalSeconds, RangeParameters.ToTime.TotalSeconds);

                    t = rtspManager.Send(play);
                    complete = t.WaitComplete(DefaultWaitTimeout);

                    complete &= t.IsResponseOk;

                    break;

                case MethodTypes.PAUSE:
                    RTSPPause pause = rtspManager.CreatePause();

                    t = rtspManager.Send(pause);
                    complete = t.WaitComplete(DefaultWaitTimeout);

                    complete &= t.IsResponseOk;

                    break;

                case MethodTypes.GET_PARAMETER:
                    RTSPGetParameter getParam;

                    getParam = rtspManager.CreateGetParameter();
                    t = rtspManager.Send(getParam);

                    complete = t.WaitComplete(DefaultWaitTimeout);


                    complete &= t.IsResponseOk;

                    break;

            }

            // The transaction stays null for any method other than PLAY, PAUSE or GET_PARAMETER,
            // and the method then returns false.
            if (t !=null)
				rtspManager.Remove (t);

            if (t == null || !t.IsResponseOk)
                return complete;

			// Subscribers get the reply's RTP-Info header tagged as InformationType.RtpInfo.
			if (t.Response.FindHeader(HeaderTypes.RTPINFO) != null )
				if (onInformationUpdate != null)
					onInformationUpdate (InformationType.RtpInfo, t.Response.FindHeader(HeaderTypes.RTPINFO));

            return complete;
        }

        /// <summary>
        /// Counts the teardown as done when a reply arrives in time or the transaction was aborted,
        /// and only logs otherwise.
        /// </summary>
        public bool TearDownSession()
        {
            bool result = false;

            RTSPTeardown tearDown = rtspManager.CreateTeardown();
            Transaction t = rtspManager.Send(tearDown);
            bool ok = t.WaitComplete(TearDownWaitReplyTimeout);

            if (ok || t.IsAborted)
                result = true;
            else
                RaiseOnLog("Completed Teardown , but Response Not Ok");

            // Raised whatever the result, and with null parameters, so OnDisconnect subscribers
            // must accept a null argument.
            if (onDisconnect != null)
                onDisconnect(this, null);

            return result;
        }




       

        /// <summary>
        /// Each accessor reads the current delegate, builds the combined or reduced delegate, and
        /// swaps it in only if the field still holds what was read. If another thread changed the
        /// field in between, the loop retries, so two concurrent subscriptions cannot overwrite
        /// each other.
        /// </summary>
        public event OnLog OnLog
        {
            add
            {
                OnLog a, b;
                do
                {
                    a = this.onLog;
                    b = (OnLog)Delegate.Combine(a, value);
                }
                while (System.Threading.Interlocked.CompareExchange(ref this.onLog, b, a) != a);
            }
            remove
            {
                OnLog a, b;
                do
                {
                    a = this.onLog;
                    b = (OnLog)Delegate.Remove(a, value);
                }
                while (System.Threading.Interlocked.CompareExchange(ref this.onLog, b, a) != a);
            }
        }

        /// <summary>
        /// Raised with the interleaved slices the manager receives on the RTSP connection.
        /// </summary>
        public event OnInterLeaveData OnInterleaveData
        {
            add
            {
                OnInterLeaveData a, b;
                do
                {
                    a = this.onInterleaveData;
                    b = (OnInterLeaveData)Delegate.Combine(a, value);
                }
                while (System.Threading.Interlocked.CompareExchange(ref this.onInterleaveData, b, a) != a);
            }
            remove
            {
                OnInterLeaveData a, b;
                do
                {
                    a = this.onInterleaveData;
                    b = (OnInterLeaveData)Delegate.Remove(a, value);
                }
                while (System.Threading.Interlocked.CompareExchange(ref this.onInterleaveData, b, a) != a);
            }
        }

        /// <summary>
        /// Subscribers get requests that the server sends to this client, such as server-initiated
        /// RTSP messages.
        /// </summary>
        public event RTSPManager.RequestReceivedCallback OnRequestReceived
        {
            add
            {
                RTSPManager.RequestReceivedCallback a, b;
                do
                {
                    a = this.onRequestReceived;
                    b = (RTSPManager.RequestReceivedCallback)Delegate.Combine(a, value);
                }
                while (System.Threading.Interlocked.CompareExchange(ref this.onRequestReceived, b, a) != a);
            }
            remove
            {
                RTSPManager.RequestReceivedCallback a, b;
                do
                {
                    a = this.onRequestReceived;
                    b = (RTSPManager.RequestReceivedCallback)Delegate.Remove(a, value);
                }
                while (System.Threading.Interlocked.CompareExchange(ref this.onRequestReceived, b, a) != a);
            }
        }

        /// <summary>
        /// Raised both for manager disconnects and by TearDownSession.
        /// </summary>
        public event NetworkOperationCompleteArgs OnDisconnect
        {
            add
            {
                NetworkOperationCompleteArgs a, b;
                do
                {
                    a = this.onDisconnect;
                    b = (NetworkOperationCompleteArgs)Delegate.Combine(a, value);
                }
                while (System.Threading.Interlocked.CompareExchange(ref this.onDisconnect, b, a) != a);
            }
            remove
            {
                NetworkOperationCompleteArgs a, b;
                do
                {
                    a = this.onDisconnect;
                    b = (NetworkOperationCompleteArgs)Delegate.Remove(a, value);
                }
                while (System.Threading.Interlocked.CompareExchange(ref this.onDisconnect, b, a) != a);
            }
        }

       
		/// <summary>
		/// Raised only by ExecuteAggregate, when its reply carries an RTP-Info header.
		/// </summary>
		public event OnInformationUpdateArgs OnInformationUpdate {
			add {
				OnInformationUpdateArgs a, b;
				do {
					a = this.onInformationUpdate;
					b = (OnInformationUpdateArgs) Delegate.Combine (a, value);
				} while (System.Threading.Interlocked.CompareExchange (ref
						this.onInformationUpdate, b, a) != a);
			}
			remove {
				OnInformationUpdateArgs a, b;
				do {
					a = this.onInformationUpdate;
					b = (OnInformationUpdateArgs) Delegate.Remove (a, value);
				} while (System.Threading.Interlocked.CompareExchange (ref
						this.onInformationUpdate, b, a) != a);
			}
		}
		}
}
