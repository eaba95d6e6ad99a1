namespace EvtaFen.Audio.Devices
{
    // what PCMAudioSink's capture source did last
    public enum PCMAudioSinkState
    {
        /// <summary>
        /// This is the default value, so a new sink's CurrentState reads Stopped until capture
        /// starts.
        /// </summary>
        Stopped,
        Started,
    }
}
