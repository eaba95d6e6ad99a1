namespace EvtaFen.Protocols.Streaming.Rtsp
{
    /// <summary>
    /// What an InterleaveSlice holds: DATA is a `$` frame of an interleaved channel (RTP or RTCP).
    /// </summary>
    public enum InterleaveContentType
    {
        /// <summary>
        /// The only kind the receive loop of RTSPManager produces.
        /// </summary>
        DATA
    }
}
