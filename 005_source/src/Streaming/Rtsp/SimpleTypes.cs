using System;
using EvtaFen.Protocols.Streaming.Rtp;

namespace EvtaFen.Protocols.Streaming.Rtsp
{
    /// <summary>
    /// The steps SimpleRTSP's state machine goes through; a WAIT_ state waits for the server's answer.
    /// </summary>
    public enum SimpleState
    {
        NONE,
        DESCRIBE,
        WAIT_DESCRIBE,
        SETUP,
        WAIT_SETUP,
        SETUP_COMPLETE,
        PLAY,
        WAIT_PLAY,
        WAIT_TERMINATION,
        TEARDOWN,
        WAIT_TEARDOWN,
        TERMINATED,
        ERROR
    }

    /// <summary>
    /// What SimpleRTSP sends every KeepAliveFrequency ms while it plays.
    /// </summary>
    [Flags]
    public enum KeepAliveType
    {
        NONE = 0,
        RTCP = 1,
        OPTIONS = 2,
        GETPARAMETER = 4
    }

    public enum VideoCodecs
    {
        NONE,
        H263_1996,
        H263_1998,
        MPEG4,
        H264
    }

    public enum AudioCodecs
    {
        NONE,
        G711U,
        G711A,
        AMRNB,
        AAC
    }

    public delegate void OnChannelData(RTPPacket packet);

    public delegate void OnCompleteFrame(RTPFrame frame);

    public delegate void OnDisconnect();
}
