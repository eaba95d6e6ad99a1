using System;
using System.Collections.Generic;

namespace EvtaFen.Protocols.Streaming.Rtsp.Extensions
{
    /// <summary>
    /// The state of a SubStream; it starts Uninitialized, which is SubStreamState.Off.
    /// </summary>
    public enum VcrStates
    {
        Uninitialized,
        Play,
        Pause,
        Error
    }

    /// <summary>
    /// A sub stream may be set up only while it is Off, i.e. not yet initialized.
    /// </summary>
    public static class SubStreamState
    {
        public const VcrStates Off = VcrStates.Uninitialized;
    }

    /// <summary>
    /// The player controls of a stream.
    /// </summary>
    public interface IVcr
    {
        bool Play();
        bool Pause();
        bool Seek(TimeSpan Position);
    }

    public enum InformationType
    {
        RtpInfo,
        PlayComplete
    }

    public delegate void OnLog(object sender, string log);

    public delegate void OnInterLeaveData(RtspPrimitives sender, IEnumerable<InterleaveSlice> slices);

    public delegate void OnInformationUpdateArgs(InformationType type, object parameters);

    public delegate void OnSubStreamInterleaveData(SubStream sender, InterleaveSlice slice);

    public delegate void OnSubStreamEndOfStreamIndication(SubStream sender, uint timestamp);

    public delegate void OnSubStreamDisconnect(SubStream sender);
}
