namespace EvtaFen.Protocols.Streaming.Rtp
{
    /// <summary>
    /// How a sequence number stood to the ones before it (ExtendedSequenceNumber).
    /// </summary>
    public enum SequenceState
    {
        SEQUENCE_OK,
        SEQUENCE_MISORDERED,
        SEQUENCE_EQUAL
    }
}
