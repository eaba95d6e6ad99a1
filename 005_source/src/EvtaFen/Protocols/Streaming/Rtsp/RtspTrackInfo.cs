using EvtaFen.Protocols.Streaming.Sdp;

namespace EvtaFen.Protocols.Streaming.Rtsp
{
	/// <summary>
	/// NAME : RtspTrackInfo
	/// DESC : RTSP Track Info.
	/// </summary>
	public sealed class RtspTrackInfo
	{
		/// <summary>
		/// Track URL for SETUP command.
		/// If not given, use base_URL
		/// </summary>
		public URL trackURL;

		public SDPMedia mediaAttribute;
		/// <summary>
		/// RTSP Interleaved channel id for Sender Report.
		/// For TCP transport only.
		/// </summary>
		public byte ChannelID;

		/// <summary>
		/// Connection informations
		/// </summary>
		public TrackData TrackData;

		/// <summary>
		/// Media capability
		/// </summary>
		public Extensions.MediaCapability MediaCapability;

		/// <summary>
		/// Constructor.
		/// </summary>
		public RtspTrackInfo()
		{
			// Only TrackData is created here. trackURL, mediaAttribute and MediaCapability stay
			// null, and ChannelID stays 0, until assigned.
			TrackData = new TrackData();
		}
	}
}
