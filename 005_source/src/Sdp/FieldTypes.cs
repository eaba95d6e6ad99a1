/*
 * The SDP line kinds that a BaseField subclass reports through its FieldType.
 */
namespace EvtaFen.Protocols.Streaming.Sdp {
    public enum FieldTypes {
        Attribute,
        Bandwidth,
        Connection,
        Email,
        Info,
        Media,
        Origin,
        Phone,
        Session,
        Version,
        Time,
        Uri
    }

}
