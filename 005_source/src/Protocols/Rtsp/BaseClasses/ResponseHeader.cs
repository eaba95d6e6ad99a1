/*
 * Reads and writes the status line of an RTSP response. Parse splits an incoming line into
 * version, numeric code and reason text, and ToString writes those three back out separated by
 * single spaces and ended by CRLF. GetResponseCodeText maps a code to its reason phrase from
 * Constants, and Create pairs that phrase with the RTSP version constant to build the status line
 * for an outgoing response. The three fields are the only state: Parse overwrites all of them, and
 * the properties read or set them directly.
 */
using System;

namespace EvtaFen.Protocols.Streaming.Rtsp
{
    public class ResponseHeader : BaseHeader
    {
        private string version;
        /// <summary>
        /// Left at 0 when the code token of a parsed line is not an integer; 0 has no entry in
        /// GetResponseCodeText, so it maps to Unknown.
        /// </summary>
        private int responseCode;
        private string responseString;

        public ResponseHeader()
        {
            // Tags this header as the status line, so it can be told apart from other BaseHeader
            // kinds that share the same Parse and ToString members.
            HeaderType = HeaderTypes.RESPONSELINE;
        }

        public override string ToString()
        {
            // Rebuilds the line in wire order, for example a version of RTSP/1.0 with code 404
            // gives RTSP/1.0, then 404, then the NotFound text, then CRLF.
            return string.Format("{0} {1} {2}{3}", Version, ResponseCode, ResponseString, ParserHelper.CarriageReturnLineFeed);
        }

        public override bool Parse(string line)
        {

            // One cursor is shared by all three reads and passed by ref, so each read continues
            // where the previous one stopped instead of starting again at the beginning of the
            // line.
            int pos = 0;
            version = ParserHelper.NextStringByToken(line, ref pos, Constants.Whitespace);
            string responseCodeStr = ParserHelper.NextStringByToken(line, ref pos, Constants.Whitespace);
            // A non-numeric code such as 2OO does not throw here; the code simply ends up as 0 and
            // parsing carries on.
            bool responseCodeParsed = Int32.TryParse(responseCodeStr, out responseCode);
            if (responseCodeParsed == false)
            {
                responseCode = 0;
            }

            // The last read stops at the carriage return rather than at whitespace, so a reason
            // phrase with spaces, such as Session Not Found, is kept whole.
            responseString = ParserHelper.NextStringByToken(line, ref pos, ParserHelper.CarriageReturn);
            // Success is reported even when the code fell back to 0, so a caller that must reject
            // a malformed status line has to check ResponseCode itself.
            return true;
        }

        public string Version
        {
            get
            {
                return version;
            }
            set
            {
                version = value;
            }
        }

        public int ResponseCode
        {
            get
            {
                return responseCode;
            }
            set
            {
                responseCode = value;
            }
        }

        public string ResponseString
        {
            get
            {
                return responseString;
            }
            set
            {
                responseString = value;
            }
        }

        /// <summary>
        /// Looks up the phrase by exact match on the code, with no fallback by range, so 409, 0 or
        /// 999 all return Unknown.
        /// </summary>
        public static string GetResponseCodeText(int responseCode)
        {
            string responseCodeText = "Unknown";

            switch (responseCode)
            {
                case 100:
                    responseCodeText = Constants.Continue;
                    break;
                case 200:
                    responseCodeText = Constants.OK;
                    break;
                case 201:
                    responseCodeText = Constants.Created;
                    break;
                case 250:
                    responseCodeText = Constants.LowOnStorageSpace;
                    break;
                case 300:
                    responseCodeText = Constants.MultipleChoices;
                    break;
                case 301:
                    responseCodeText = Constants.MovedPermanently;
                    break;
                case 302:
                    responseCodeText = Constants.Found;
                    break;
                case 303:
                    responseCodeText = Constants.SeeOther;
                    break;
                case 305:
                    responseCodeText = Constants.UseProxy;
                    break;
                case 400:
                    responseCodeText = Constants.BadRequest;
                    break;
                case 401:
                    responseCodeText = Constants.Unauthorized;
                    break;
                case 402:
                    responseCodeText = Constants.PaymentRequired;
                    break;
                case 403:
                    responseCodeText = Constants.Forbidden;
                    break;
                case 404:
                    responseCodeText = Constants.NotFound;
                    break;
                case 405:
                    responseCodeText = Constants.MethodNotAllowed;
                    break;
                case 406:
                    responseCodeText = Constants.NotAcceptable;
                    break;
                case 407:
                    responseCodeText = Constants.ProxyAuthenticationRequired;
                    break;
                case 408:
                    responseCodeText = Constants.RequestTimeout;
                    break;
                case 410:
                    responseCodeText = Constants.Gone;
                    break;
                case 411:
                    responseCodeText = Constants.LengthRequired;
                    break;
                case 412:
                    responseCodeText = Constants.PreconditionFailed;
                    break;
                case 413:
                    responseCodeText = Constants.RequestEntityTooLarge;
                    break;
                case 414:
                    responseCodeText = Constants.RequestURITooLarge;
                    break;
                case 415:
                    responseCodeText = Constants.UnsupportedMediaType;
                    break;
                // Codes 451 to 462 are RTSP-specific statuses and sit after the HTTP-style 4xx
                // codes above.
                case 451:
                    responseCodeText = Constants.InvalidParameter;
                    break;
                case 452:
                    responseCodeText = Constants.IllegalConferenceIdentifier;
                    break;
                case 453:
                    responseCodeText = Constants.NotEnoughBandwidth;
                    break;
                case 454:
                    responseCodeText = Constants.SessionNotFound;
                    break;
                case 455:
                    responseCodeText = Constants.MethodNotValidInThisState;
                    break;
                case 456:
                    responseCodeText = Constants.HeaderFieldNotValid;
                    break;
                case 457:
                    responseCodeText = Constants.InvalidRange;
                    break;
                case 458:
                    responseCodeText = Constants.ParameterIsReadOnly;
                    break;
                case 459:
                    responseCodeText = Constants.AggregateOperationNotAllowed;
                    break;
                case 460:
                    responseCodeText = Constants.OnlyAggregateOperationAllowed;
                    break;
                case 461:
                    responseCodeText = Constants.UnsupportedTransport;
                    break;
                case 462:
                    responseCodeText = Constants.DestinationUnreachable;
                    break;
                case 500:
                    responseCodeText = Constants.InternalServerError;
                    break;
                case 501:
                    responseCodeText = Constants.NotImplemented;
                    break;
                case 502:
                    responseCodeText = Constants.BadGateway;
                    break;
                case 503:
                    responseCodeText = Constants.ServiceUnavailable;
                    break;
                case 504:
                    responseCodeText = Constants.GatewayTimeout;
                    break;
                case 505:
                    responseCodeText = Constants.RTSPVersionNotSupported;
                    break;
                case 551:
                    responseCodeText = Constants.OptionNotSupported;
                    break;
            }

            return responseCodeText;
        }

        /// <summary>
        /// Builds the status line for an outgoing response. The text always comes from
        /// GetResponseCodeText, so Create(454) carries the SessionNotFound text and a code with no
        /// entry in the table carries Unknown.
        /// </summary>
        public static ResponseHeader Create(int responseCode)
        {
            return new ResponseHeader()
            {
                Version = Constants.RTSPVersion, 
                ResponseCode = responseCode,
                ResponseString = ResponseHeader.GetResponseCodeText(responseCode)
            };
        }

    }
}
