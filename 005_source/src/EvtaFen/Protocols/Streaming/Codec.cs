namespace EvtaFen.Protocols.Streaming
{
    /// <summary>
    /// The coding of an RTSP track's media, as MediaParser reads it from the SDP; Custom is raw application data.
    /// </summary>
    public enum Codec
    {
        Custom,
        G711U,
        G711A,
        AAC,
        H263,
        H264,
        MPEG4
    }
}
