/*
 * Shared RTSP text values: the protocol version token, a single-space separator, and the reason
 * phrases that go with each status code. The phrases are const, so their values are copied into
 * calling code at compile time. RTSPVersion is a property and is read at run time.
 */
namespace EvtaFen.Protocols.Streaming.Rtsp
{
    public class Constants
    {
        /// <summary>
        /// All members are static, so no instance is needed to use them.
        /// </summary>
        public Constants()
        {
        }

        /// <summary>
        /// Returns the same version token on every call. Changing it here affects every caller at
        /// run time, without a recompile of those callers.
        /// </summary>
        public static string RTSPVersion
        {
            get {
                return "RTSP/1.0";
            }
        }

        /// <summary>
        /// A single space, for joining the parts of a message line.
        /// </summary>
        public const string Whitespace = " ";

        // status texts of RFC 2326, 7.1.1
        public const string Continue = "Continue";
        /// <summary>
        /// Each phrase is bare text with no numeric code and no line ending. The caller adds both.
        /// </summary>
        public const string OK = "OK";
        public const string Created = "Created";
        public const string LowOnStorageSpace = "Low on Storage Space";
        public const string MultipleChoices = "Multiple Choices";
        public const string MovedPermanently = "Moved Permanently";
        public const string Found = "Found";
        public const string SeeOther = "See Other";
        public const string UseProxy = "Use Proxy";
        public const string BadRequest = "Bad Request";
        public const string Unauthorized = "Unauthorized";
        public const string PaymentRequired = "Payment Required";
        public const string Forbidden = "Forbidden";
        public const string NotFound = "Not Found";
        public const string MethodNotAllowed = "Method Not Allowed";
        public const string NotAcceptable = "Not Acceptable";
        public const string ProxyAuthenticationRequired = "Proxy Authentication Required";
        public const string RequestTimeout = "Request Time-out";
        public const string Gone = "Gone";
        public const string LengthRequired = "Length Required";
        public const string PreconditionFailed = "Precondition Failed";
        public const string RequestEntityTooLarge = "Request Entity Too Large";
        public const string RequestURITooLarge = "Request-URI Too Large";
        public const string UnsupportedMediaType = "Unsupported Media Type";
        /// <summary>
        /// The name differs from the phrase it holds, so search by the name InvalidParameter, not
        /// by the phrase text.
        /// </summary>
        public const string InvalidParameter = "Parameter Not Understood";
        /// <summary>
        /// The name and the phrase differ here too, so look it up by the name
        /// IllegalConferenceIdentifier.
        /// </summary>
        public const string IllegalConferenceIdentifier = "Conference Not Found";
        public const string NotEnoughBandwidth = "Not Enough Bandwidth";
        public const string SessionNotFound = "Session Not Found";
        public const string MethodNotValidInThisState = "Method Not Valid in This State";
        public const string HeaderFieldNotValid = "Header Field Not Valid for Resource";
        public const string InvalidRange = "Invalid Range";
        public const string ParameterIsReadOnly = "Parameter Is Read-Only";
        /// <summary>
        /// From here on, some phrases keep lower-case words. An exact comparison against a received
        /// phrase therefore depends on the case as written.
        /// </summary>
        public const string AggregateOperationNotAllowed = "Aggregate operation not allowed";
        public const string OnlyAggregateOperationAllowed = "Only aggregate operation allowed";
        public const string UnsupportedTransport = "Unsupported transport";
        public const string DestinationUnreachable = "Destination unreachable";
        public const string InternalServerError = "Internal Server Error";
        public const string NotImplemented = "Not Implemented";
        public const string BadGateway = "Bad Gateway";
        public const string ServiceUnavailable = "Service Unavailable";
        public const string GatewayTimeout = "Gateway Time-out";
        public const string RTSPVersionNotSupported = "RTSP Version not supported";
        public const string OptionNotSupported = "Option not supported";
    }
}
