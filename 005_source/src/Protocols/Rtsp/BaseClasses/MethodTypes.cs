/*
 * The RTSP request methods, with each member named exactly as its method token.
 */
namespace EvtaFen.Protocols.Streaming.Rtsp
{
    public enum MethodTypes
    {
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
