namespace EvtaFen.Protocols.Streaming
{
    /// <summary>
    /// The body of an RTSP message (the SDP of a DESCRIBE response): parsed from the text after the
    /// headers and written back with ToString().
    /// </summary>
    public interface IMessageAppendix
    {
        /// <summary>
        /// Takes only the body text, headers already removed; the bool reports whether it was read.
        /// </summary>
        bool Parse(string stringToParse);
    }
}
