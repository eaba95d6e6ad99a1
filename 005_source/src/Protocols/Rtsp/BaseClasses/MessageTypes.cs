namespace EvtaFen.Protocols.Streaming.Rtsp
{
    /// <summary>
    /// Whether a message is a request or a response; the method members' names are the method names
    /// written on the request line (MessageTypes.OPTIONS.ToString()).
    /// </summary>
    public enum MessageTypes
    {
        REQUEST,
        RESPONSE,
        OPTIONS,
        DESCRIBE,
        ANNOUNCE,
        SETUP,
        PLAY,
        PAUSE,
        TEARDOWN,
        GET_PARAMETER,
        REDIRECT,
        RECORD
    }
}
