using System.Windows;
using EvtaFen.Protocols.Streaming.Sdp;

namespace EvtaFen.Protocols.Streaming.Rtsp
{
	/// <summary>
	/// NAME : SessionInformation
	/// DESC :  RTSP Session informations.
	///  
	///  The RTSP client should be able to receive audio and video on the
	///  same UDP pair, the audio traffic being distinguished by the payload
	///  type field in the header. When an aggregate stream control is issued on the session, then all of the media streams are controlled with a single network call. 
	/// </summary>
	public sealed class SessionInformation
	{
		/// <summary>
		/// Aggregate URL for aggregate control. If this parameter is set, "Aggregate" URL in SDP media entity will be used first.
		/// </summary>
		public URL aggreateURL;

		/// <summary>
		/// Base URL from SDP media entity.
		/// </summary>
		public URL baseURL;

		/// <summary>
		/// Request URL from SDP media entity.
		/// </summary>
		public URL requestURL;

		/// <summary>
		/// Session ID from RTSP Server.
		/// </summary>
		public string sessionID;

		/// <summary>
		/// Session Range.
		/// Client setups an empty array for current relative time when it call Setup()  and Play() function.
		/// Server update the end play time on each Play() call.
		/// </summary>
		public RangeParameters SessionRange;
	}
}
