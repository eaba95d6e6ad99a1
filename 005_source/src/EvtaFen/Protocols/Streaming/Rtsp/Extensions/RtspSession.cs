using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;

using EvtaFen.Network;
using EvtaFen.Protocols.Streaming.Rtp;

namespace EvtaFen.Protocols.Streaming.Rtsp.Extensions
{
    public class RtspSession
    {
        /// <summary>
        /// Raised when RAW application data is received
        /// </summary>
        public event ApplicationData.RawApplicationDataReceivedCallback OnRawApplicationData;

        /// <summary>
        /// Raised when a request is received from a proxy server
        /// </summary>
        public event RTSPManager.RequestReceivedCallback OnRequestReceived;

        /// <summary>
        /// Raised by the primitives layer when the current transport is about to be closed
        /// </summary>
        public event NetworkOperationCompleteArgs OnDisconnect;

        public Guid SessionId = Guid.NewGuid();
        public bool IsSessionSetup = false;
        public List<SubStream> SubStreams = new List<SubStream>();
        public TimeSpan KeepAliveTimeout = TimeSpan.FromSeconds(10);

        readonly RtspPrimitives primitives;

        /// <summary>
        /// Creates an RTSP session
        /// </summary>
        /// <param name="TrackInfoList">List of track information to implement</param>
        /// <param name="primitives">An initialized RtspPrimitives object</param>
        public RtspSession(ReadOnlyCollection<RtspTrackInfo> TrackInfoList, RtspPrimitives primitives)
        {
            this.primitives = primitives;
            primitives.OnInterleaveData += InterleavedDataCallback;
            primitives.OnRequestReceived += RequestReceived;
            primitives.OnDisconnect += PrimitivesDisconnectIssued;
            primitives.OnInformationUpdate += HandleInformationUpdate;

            foreach (RtspTrackInfo TrackInfo in TrackInfoList)
            {
                if (TrackInfo.MediaCapability != null)
                {
                    var Sub = new SubStream(this, TrackInfo);
                    SubStreams.Add(Sub);
                }
            }
        }
        private void HandleInformationUpdate(InformationType Type, object Parameters)
        {
            switch (Type)
            {
                case InformationType.PlayComplete:
                    var Info = Parameters as RTPInfo;
                    foreach (var TrackInfo in Info.Tracks)
                    {
                        foreach (var Stream in SubStreams)
                        {
                            if (TrackInfo.Url.ToString() == Stream.TrackInfo.trackURL.ToString())
                            {
                                Stream.EnableTimestampFilter((uint)TrackInfo.RtpTime);
                            }
                        }
                    }
                    break;
            }
        }

        private void PrimitivesDisconnectIssued(object sender, TransportCompletionParameters e)
        {
            if (OnDisconnect != null)
            {
                OnDisconnect(this, e);
            }
        }

        /// <summary>
        /// Received a request from a proxy
        /// </summary>
        /// <param name="RequestInfo"></param>
        /// <param name="Response"></param>
        private void RequestReceived(RTSPRequest RequestInfo, ref RTSPResponse Response)
        {
            if (OnRequestReceived != null)
            {
                OnRequestReceived(RequestInfo, ref Response);
            }
        }

        /// <summary>
        /// Called by the RtspPrimitives layer when interleaved data is detected
        /// </summary>
        /// <param name="Primitives"></param>
        /// <param name="packets"></param>
        private void InterleavedDataCallback(RtspPrimitives Primitives, IEnumerable<InterleaveSlice> packets)
        {
            foreach (var Packet in packets)
            {
                foreach (SubStream Sub in SubStreams)
                {
                    if (!Sub.UseSubStream) continue;
                    if ((Sub.TrackInfo.ChannelID == Packet.Channel) || (primitives.Configuration.UseRtcpInterleaveChannel && Sub.TrackInfo.ChannelID + 1 == Packet.Channel))
                    {
                        Sub.AddSlice(Packet);
                        
                        if (OnRawApplicationData != null && Sub.TrackInfo.ChannelID == Packet.Channel && Sub.TrackInfo.MediaCapability.Codec == Codec.Custom)
                        {
                            RTPPacket RTPPacket = Sub.CreateRtpPacket(Packet);
                            OnRawApplicationData(this, Sub, RTPPacket);
                        }

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Setups up the session and all available substreams
        /// </summary>
        public bool SetupSubStreams()
        {
            var Available = from SubStream in SubStreams where SubStream.UseSubStream == true select SubStream;

            bool Success = primitives.CreateSession(Available);
            return Success;
        }

        /// <summary>
        /// Plays the current session
        /// </summary>
        public bool PlaySubStreams(List<SubStream> subs)
        {
            bool Success = primitives.ExecuteSessionNonAggregate(MethodTypes.PLAY, subs);
            return Success;
        }
        /// <summary>
        /// Plays the current session
        /// </summary>
        public bool PlayAggregatedSession()
        {
            bool Success = primitives.ExecuteAggregate(MethodTypes.PLAY);
            return Success;
        }

        /// <summary>
        /// Pauses the current session
        /// </summary>
        public bool PauseAggregatedSession()
        {
            return primitives.ExecuteAggregate(MethodTypes.PAUSE);
        }

        /// <summary>
        /// Pauses the current session
        /// </summary>
        public bool PauseSubStreams(List<SubStream> subs)
        {
            return primitives.ExecuteSessionNonAggregate(MethodTypes.PAUSE, subs);
        }

        /// <summary>
        /// Resumes the given substreams
        /// </summary>
        public bool ResumeSubStreams(List<SubStream> subs)
        {
            RangeParameters Range = new RangeParameters();
            Range.RangeType = RangeDefinition.Now;
            
            return primitives.ExecuteSessionNonAggregate(MethodTypes.PLAY, subs, Range);
        }

        /// <summary>
        /// Seeks in the current aggregated session
        /// </summary>
        public bool SeekAggregatedSession(TimeSpan position)
        {
            RangeParameters Range = new RangeParameters();
            Range.FromTime = position;
            Range.ToTime = TimeSpan.Zero;
            Range.RangeType = RangeDefinition.Interval;

            return primitives.ExecuteAggregate(MethodTypes.PLAY, Range);
        }

        /// <summary>
        /// Seeks to the specified position in the given substreams
        /// </summary>
        public bool SeekSubStreams(List<SubStream> subs, TimeSpan position)
        {
            RangeParameters Range = new RangeParameters();
            Range.FromTime = position;
            Range.ToTime = position;
            Range.RangeType = RangeDefinition.Interval;

            return primitives.ExecuteSessionNonAggregate(MethodTypes.PLAY, subs, Range);
        }

        /// <summary>
        /// Sends a GET_PARAMETER request to the server. This is intended to keep a session alive.
        /// </summary>
        /// <returns></returns>
        public bool SendKeepAlive()
        {
            return primitives.ExecuteAggregate(MethodTypes.GET_PARAMETER);
        }

        /// <summary>
        /// Tears down the current session
        /// </summary>
        /// <returns>True if successful</returns>
        public bool TearDownSession()
        {
            bool Success = false;

            Success = primitives.TearDownSession();
            primitives.Close();

            return Success;
        }

        /// <summary>
        /// Waits for a number of frames in a stream to be received
        /// </summary>
        public static bool WaitForFrames(IEnumerable<SubStream> subs, int numberOfFrames, TimeSpan timeout)
        {
            DateTime Start;

            foreach (SubStream Sub in subs)
            {
                // No frames when raw application data only.
                if (Sub.TrackInfo.MediaCapability.Codec == Codec.Custom)
                    continue;

                Start = DateTime.Now;
                while (Sub.Configuration.TotalFramesComplete < numberOfFrames)
                {
                    Thread.Sleep(5);

                    if ((DateTime.Now - Start) > timeout)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns session information
        /// </summary>
        public SessionInformation Info
        {
            get
            {
                return primitives.SessionInfo;
            }
        }

        /// <summary>
        /// Returns the substream's that are still 'active'. An active stream is one that should be
        /// currently pulling sample data from the server.
        /// </summary>
        public IEnumerable<SubStream> ActiveStreams
        {
            get
            {
                var allStreams = from SubStream in SubStreams 
                                 where SubStream.UseSubStream 
                                 select SubStream;
                return allStreams;
            }
        }
    }
}
