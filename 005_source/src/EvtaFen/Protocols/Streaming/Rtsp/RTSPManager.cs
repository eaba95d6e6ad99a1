/*
 * Init builds the session URLs and connects a TCPClient, and Start begins its receive chain;
 * requests sent before Start get no answers. Send records a Transaction, then Write numbers the
 * request, adds the session and authorization, and sends it. HandleReceive joins the leftover
 * bytes with each new read and cuts them into `$` frames and text messages. Responses are matched
 * to transactions by CSeq, and a 401 is answered once with credentials. A DESCRIBE answer fills
 * the track list and the aggregate URL used by later requests.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using EvtaFen.Network;
using EvtaFen.Protocols.Streaming.Sdp;

namespace EvtaFen.Protocols.Streaming.Rtsp
{
    /// <summary>
    /// The RTSP client connection (RFC 2326): builds the requests of a session, numbers them (CSeq), adds the session
    /// id and the credentials, pairs each response with its request in a Transaction, and splits what the server
    /// sends into messages (framed by Content-Length) and `$` interleaved channel data (10.12). The tracks come from
    /// the SDP of the DESCRIBE answer. Callbacks are raised on the receive thread.
    /// </summary>
    public class RTSPManager
    {
        public delegate void ResponseReceivedCallback(RTSPResponse response);

        /// <summary>
        /// A handler may change the 200 answer or set it to null; with null, nothing is sent back.
        /// </summary>
        public delegate void RequestReceivedCallback(RTSPRequest request, ref RTSPResponse response);

        public delegate void InterleaveDataCallback(IEnumerable<InterleaveSlice> slices);

        public event ResponseReceivedCallback OnResponseReceived;
        public event RequestReceivedCallback OnRequestReceived;
        public event NetworkOperationCompleteArgs OnDisconnect;
        public event InterleaveDataCallback OnInterleaveData;
        public event LogEventCallback OnLog;

        /// <summary>
        /// Milliseconds the receive loop rests after each read (0: none).
        /// </summary>
        public int NetworkThrottle { get; set; }

        /// <summary>
        /// The three URLs start equal in Init; ReadTracks moves the base and aggregate URLs to what
        /// the DESCRIBE answer gives. The session id is taken from any response that carries one.
        /// </summary>
        public SessionInformation SessionInfo = new SessionInformation();

        /// <summary>
        /// Every sent request stays here until Remove or Close. The lock also covers Write, so
        /// numbering and sending happen one request at a time.
        /// </summary>
        readonly List<Transaction> _transactions = new List<Transaction>();
        readonly List<RtspTrackInfo> _tracks = new List<RtspTrackInfo>();
        TCPClient _client;
        /// <summary>
        /// The bytes of a message or `$` frame not yet fully received, kept for the next read.
        /// </summary>
        byte[] _received = new byte[0];
        /// <summary>
        /// The last CSeq given out; the first request is numbered 1.
        /// </summary>
        int _sequence;
        string _username;
        string _password;
        /// <summary>
        /// The challenge of the last 401 answered; once set, each request written after it gets an
        /// Authorization header.
        /// </summary>
        string _authenticate;

        public RTSPManager()
        {
        }

        /// <summary>
        /// Connects to the server; resource is an rtsp:// URL or a path on that server.
        /// </summary>
        public bool Init(EndPoint endpoint, string resource)
        {
            URL url = new URL(resource);
            if (!IsAbsolute(resource))
            {
                IPEndPoint ip = endpoint as IPEndPoint;
                DnsEndPoint dns = endpoint as DnsEndPoint;
                string host = ip != null ? ip.Address + ":" + ip.Port : dns.Host + ":" + dns.Port;
                url = new URL("rtsp://" + host + "/" + resource.TrimStart('/'));
            }
            // All three URLs stay equal until a DESCRIBE answer is read.
            SessionInfo.requestURL = SessionInfo.baseURL = SessionInfo.aggreateURL = url;

            _client = new TCPClient();
            _client.OnReceive += HandleReceive;
            _client.OnDisconnect += HandleDisconnect;
            return _client.Connect(endpoint, true);
        }

        public bool Start()
        {
            // False until Init has connected, or after the connection is lost.
            if (_client == null || !_client.IsConnected)
                return false;
            _client.StartReceiveChain();
            return true;
        }

        /// <summary>
        /// Closes the connection; waiting transactions are aborted.
        /// </summary>
        public void Stop()
        {
            if (_client != null)
                _client.Close();
            // Only transactions still without a response are aborted; completed ones keep their
            // response.
            AbortAll();
        }

        public void Close()
        {
            Stop();
            // Unlike Stop, Close also forgets every transaction, so FindRequest and FindResponse
            // return null afterwards.
            lock (_transactions)
                _transactions.Clear();
        }

        /// <summary>
        /// The user and password a 401 is answered with (Basic or Digest, as the server asks).
        /// </summary>
        public void SetCredentials(string username, string password)
        {
            _username = username;
            _password = password;
        }

        public ReadOnlyCollection<RtspTrackInfo> TrackInfoList
        {
            get
            {
                // A copy is returned, so a caller can enumerate it while a later DESCRIBE answer
                // replaces the tracks.
                lock (_tracks)
                    return new List<RtspTrackInfo>(_tracks).AsReadOnly();
            }
        }

        public RtspTrackInfo GetTrackInfo(uint index)
        {
            lock (_tracks)
                return index < _tracks.Count ? _tracks[(int)index] : null;
        }

        public RtspTrackInfo GetTrackInfoByInterleaveChannel(byte channel)
        {
            lock (_tracks)
                return _tracks.Find(t => t.ChannelID == channel);
        }

        #region Requests

        public RTSPDescribe CreateDescribe()
        {
            RTSPDescribe describe = new RTSPDescribe(SessionInfo.requestURL);
            // The SDP requested here is what ReadTracks reads the tracks from.
            describe.AddBaseHeader(new Accept { Content = "application/sdp" });
            return describe;
        }

        public RTSPOptions CreateOptions()
        {
            return new RTSPOptions(SessionInfo.requestURL);
        }

        public RTSPGetParameter CreateGetParameter()
        {
            // The aggregate URL may differ from the request URL once a DESCRIBE answer has set it.
            return new RTSPGetParameter(SessionInfo.aggreateURL);
        }

        public RTSPTeardown CreateTeardown()
        {
            return new RTSPTeardown(SessionInfo.aggreateURL);
        }

        public RTSPPause CreatePause()
        {
            return new RTSPPause(SessionInfo.aggreateURL);
        }

        public RTSPPause CreatePause(RtspTrackInfo track)
        {
            return new RTSPPause(track.trackURL);
        }

        /// <summary>
        /// PLAY of the whole presentation from one npt time (seconds) to another; a to not after from plays to the end.
        /// </summary>
        public RTSPPlay CreatePlay(double from, double to)
        {
            RTSPPlay play = new RTSPPlay(SessionInfo.aggreateURL);
            // Example: from 10 and to 0 give "npt=10.000-"; from 10 and to 25.5 give
            // "npt=10.000-25.500".
            play.AddBaseHeader(new Range { Content = NptRange(from, to) });
            return play;
        }

        public RTSPPlay CreatePlay(RtspTrackInfo track, RangeParameters range)
        {
            RTSPPlay play = new RTSPPlay(track.trackURL);
            if (range != null)
            {
                play.AddBaseHeader(new Range
                {
                    Content = range.RangeType == RangeDefinition.Now ? "npt=now-" : NptRange(range.FromTime.TotalSeconds, range.ToTime.TotalSeconds)
                });
            }
            return play;
        }

        /// <summary>
        /// SETUP of a track with RTP (and RTCP on the next channel) interleaved on this connection.
        /// </summary>
        public RTSPSetup CreateInterleaveSetup(RtspTrackInfo track, uint channel, bool useRtcp = true)
        {
            RTSPSetup setup = new RTSPSetup(track.trackURL);
            // Example: channel 0 gives "interleaved=0-1"; with useRtcp false, it gives
            // "interleaved=0".
            setup.AddBaseHeader(new Transport { Content = "RTP/AVP/TCP;unicast;interleaved=" + channel + (useRtcp ? "-" + (channel + 1) : "") });
            return setup;
        }

        static string NptRange(double from, double to)
        {
            // The invariant culture keeps "." as the decimal point whatever the thread culture is.
            return "npt=" + from.ToString("0.000", CultureInfo.InvariantCulture) + "-"
                + (to > from ? to.ToString("0.000", CultureInfo.InvariantCulture) : "");
        }

        #endregion

        #region Sending

        public Transaction Send(RTSPRequest request)
        {
            return Send(request, null);
        }

        public Transaction Send(RTSPRequest request, RtspTrackInfo track)
        {
            Transaction t = new Transaction(request, track);
            // The transaction is listed before it is written, so a response arriving on the
            // receive thread can already find it.
            lock (_transactions)
                _transactions.Add(t);
            Write(t);
            return t;
        }

        /// <summary>
        /// Sends data on an interleaved channel: `$`, the channel, the 16-bit length, the data.
        /// </summary>
        public bool Send(byte[] data, byte channel)
        {
            // The length goes in two big-endian bytes. Example: 300 bytes of data give 0x01 and
            // 0x2C.
            byte[] frame = new byte[4 + data.Length];
            frame[0] = (byte)'$';
            frame[1] = channel;
            frame[2] = (byte)(data.Length >> 8);
            frame[3] = (byte)data.Length;
            Array.Copy(data, 0, frame, 4, data.Length);
            // False when Init was never called or the client reports an error.
            return _client != null && _client.Send(frame) != AsyncResult.Error;
        }

        // Numbers the request anew (a request answered with 401 goes again), adds the session and the credentials.
        void Write(Transaction t)
        {
            RTSPRequest request = t.Request;
            lock (_transactions)
            {
                // The old CSeq is replaced, not kept, so a resent request gets a new number; Find
                // matches responses against this current number.
                request.DeleteHeader(HeaderTypes.CSEQ);
                request.AddBaseHeader(new CSeq { Sequence = ++_sequence });
                // A Session header the caller set is left alone.
                if (SessionInfo.sessionID != null && request.FindHeader(HeaderTypes.SESSION) == null)
                    request.AddBaseHeader(new Session { SessionID = SessionInfo.sessionID });
                if (_authenticate != null)
                {
                    request.DeleteHeader(HeaderTypes.AUTHORIZATION);
                    // Recomputed on each write, because a Digest answer depends on the method and
                    // URI of this request.
                    request.AddBaseHeader(new Authorization { Content = Authorize(request) });
                }

                Log(string.Format("> {0} {1} (CSeq {2})", request.RequestLine.MethodName, request.RequestLine.RequestURL, _sequence));
                // When sending fails, the transaction is aborted but stays in the list until
                // removed.
                if (_client == null || _client.Send(Encoding.UTF8.GetBytes(request.ToString())) == AsyncResult.Error)
                    t.Abort();
            }
        }

        string Authorize(RTSPRequest request)
        {
            // Basic sends "username:password" in base64.
            if (_authenticate.TrimStart().StartsWith("Basic", StringComparison.OrdinalIgnoreCase))
                return "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(_username + ":" + _password));

            string realm = Parameter(_authenticate, "realm"), nonce = Parameter(_authenticate, "nonce");
            string uri = request.RequestLine.RequestURL.ToString();
            // Digest without qop: MD5 of "user:realm:password", then MD5 of that, the nonce and
            // MD5 of "method:uri", all as lowercase hex.
            string response = Md5(Md5(_username + ":" + realm + ":" + _password) + ":" + nonce + ":" + Md5(request.RequestLine.MethodName + ":" + uri));
            return string.Format("Digest username=\"{0}\", realm=\"{1}\", nonce=\"{2}\", uri=\"{3}\", response=\"{4}\"", _username, realm, nonce, uri, response);
        }

        static string Parameter(string header, string name)
        {
            // Only quoted values are found; a missing parameter gives an empty string.
            Match m = Regex.Match(header, name + "=\"([^\"]*)\"");
            return m.Success ? m.Groups[1].Value : "";
        }

        static string Md5(string s)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(s))).ToLowerInvariant();
        }

        #endregion

        #region Transactions

        /// <summary>
        /// Transactions are never dropped on completion, so callers remove them when done.
        /// </summary>
        public void Remove(Transaction t)
        {
            lock (_transactions)
                _transactions.Remove(t);
        }

        public void Remove(BulkTransactions bulk)
        {
            foreach (Transaction t in bulk.Transactions)
                Remove(t);
        }

        public RTSPRequest FindRequest(RTSPResponse response)
        {
            Transaction t = Find(response);
            return t == null ? null : t.Request;
        }

        public RTSPResponse FindResponse(RTSPRequest request)
        {
            lock (_transactions)
            {
                // Matched by reference, not by CSeq.
                Transaction t = _transactions.Find(x => x.Request == request);
                return t == null ? null : t.Response;
            }
        }

        Transaction Find(RTSPResponse response)
        {
            CSeq cseq = response.GetCSeq();
            if (cseq == null)
                return null;
            lock (_transactions)
            {
                // The first transaction whose request currently carries the same CSeq number.
                return _transactions.Find(t =>
                {
                    CSeq sent = t.Request.GetCSeq();
                    return sent != null && sent.Sequence == cseq.Sequence;
                });
            }
        }

        void AbortAll()
        {
            lock (_transactions)
            {
                foreach (Transaction t in _transactions)
                {
                    if (t.Response == null)
                        t.Abort();
                }
            }
        }

        #endregion

        #region Receiving

        void HandleDisconnect(object sender, TransportCompletionParameters parameters)
        {
            Log("Disconnected");
            // Waiting transactions are aborted before OnDisconnect is raised.
            AbortAll();
            if (OnDisconnect != null)
                OnDisconnect(this, parameters);
        }

        void HandleReceive(object sender, TransportCompletionParameters parameters)
        {
            ArraySegment<byte> data = parameters.Buffer;
            // The leftover bytes come first, so a message split across reads is joined again.
            byte[] b = new byte[_received.Length + data.Count];
            Array.Copy(_received, b, _received.Length);
            Array.Copy(data.Array, data.Offset, b, _received.Length, data.Count);

            List<InterleaveSlice> slices = new List<InterleaveSlice>();
            int pos = 0;
            while (pos < b.Length)
            {
                // A `$` at a message boundary starts an interleaved frame: channel byte, 16-bit
                // length, data.
                if (b[pos] == '$')
                {
                    // Waits for the whole frame. Example: a length of 0x012C needs 304 bytes from
                    // the `$`.
                    if (b.Length - pos < 4 || b.Length - pos < 4 + (b[pos + 2] << 8 | b[pos + 3]))
                        break;
                    byte[] slice = new byte[b[pos + 2] << 8 | b[pos + 3]];
                    Array.Copy(b, pos + 4, slice, 0, slice.Length);
                    slices.Add(new InterleaveSlice(slice, b[pos + 1], InterleaveContentType.DATA));
                    pos += 4 + slice.Length;
                    continue;
                }

                int end = HeaderEnd(b, pos);
                // Without the blank line the headers are incomplete, so the bytes are kept for the
                // next read.
                if (end == -1)
                    break;
                string header = Encoding.UTF8.GetString(b, pos, end - pos);
                Match length = Regex.Match(header, @"^Content-Length\s*:\s*(\d+)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                // A message without Content-Length is taken as having no body.
                int contentLength = length.Success ? int.Parse(length.Groups[1].Value) : 0;
                // When the body is not all in yet, the message stays in the buffer for the next
                // read.
                if (b.Length - end < contentLength)
                    break;

                // Frames received before this message are raised first, keeping the order of
                // arrival.
                RaiseInterleaveData(slices);
                slices = new List<InterleaveSlice>();
                // The header text ends with its blank line, so header and body join as sent.
                HandleMessage(header + Encoding.UTF8.GetString(b, end, contentLength));
                pos = end + contentLength;
            }

            // Everything from pos onward, a partial frame or message, is kept for the next read.
            _received = new byte[b.Length - pos];
            Array.Copy(b, pos, _received, 0, _received.Length);
            RaiseInterleaveData(slices);

            // Sleeping here, on the receive thread, delays the handling of the next read.
            if (NetworkThrottle > 0)
                Thread.Sleep(NetworkThrottle);
        }

        // The index after the blank line that ends the headers, or -1.
        static int HeaderEnd(byte[] b, int pos)
        {
            // The bound keeps all four compared bytes inside the buffer.
            for (int i = pos; i + 3 < b.Length; i++)
            {
                if (b[i] == '\r' && b[i + 1] == '\n' && b[i + 2] == '\r' && b[i + 3] == '\n')
                    return i + 4;
            }
            return -1;
        }

        void RaiseInterleaveData(List<InterleaveSlice> slices)
        {
            if (slices.Count > 0 && OnInterleaveData != null)
                OnInterleaveData(slices);
        }

        void HandleMessage(string text)
        {
            RTSPMessage message = new RTSPMessage();
            if (!message.Parse(text))
            {
                // An unreadable message is logged and dropped, with no answer.
                Log("< unreadable: " + ParserHelper.stripStringFromTerminationCharacters(text));
                return;
            }

            if (message.MessageType == MessageTypes.RESPONSE)
                HandleResponse(message.Response);
            else
                HandleRequest(message.Request);
        }

        void HandleResponse(RTSPResponse response)
        {
            Transaction t = Find(response);
            Log(string.Format("< {0} {1} (CSeq {2})", response.ResponseLine.ResponseCode, response.ResponseLine.ResponseString,
                response.GetCSeq() == null ? "none" : response.GetCSeq().Sequence.ToString()));
            // A response without a matching CSeq is only logged.
            if (t == null)
                return;

            WwwAuth challenge = response.FindHeader(HeaderTypes.WWW_AUTHENTICATE) as WwwAuth;
            // The request is resent at most once: Authorized set on the transaction makes a second
            // 401 complete it like any other response.
            if (response.ResponseLine.ResponseCode == 401 && challenge != null && _username != null && !t.Authorized)
            {
                _authenticate = challenge.Content;
                t.Authorized = true;
                // The same transaction is written again with a new CSeq and an Authorization
                // header, and it waits for that answer.
                Write(t);
                return;
            }

            Session session = response.FindHeader(HeaderTypes.SESSION) as Session;
            if (session != null)
                SessionInfo.sessionID = session.SessionID;

            // Tracks are read only from a successful DESCRIBE.
            if (t.Request.MethodType == MethodTypes.DESCRIBE && response.IsOK)
                ReadTracks(t.Request, response);

            // The transaction completes before OnResponseReceived is raised.
            t.Complete(response);
            if (OnResponseReceived != null)
                OnResponseReceived(response);
        }

        // A request of the server's (ANNOUNCE, GET_PARAMETER, ...): answered 200 unless a handler changes the answer.
        void HandleRequest(RTSPRequest request)
        {
            Log(string.Format("< {0} {1}", request.RequestLine.MethodName, request.RequestLine.RequestURL));
            RTSPResponse response = new RTSPResponse();
            response.ResponseLine = ResponseHeader.Create(200);
            // The answer echoes the request's CSeq so the server can match it.
            if (request.GetCSeq() != null)
                response.AddBaseHeader(new CSeq { Sequence = request.GetCSeq().Sequence });

            if (OnRequestReceived != null)
                OnRequestReceived(request, ref response);
            if (response != null && _client != null)
                _client.Send(Encoding.UTF8.GetBytes(response.ToString()));
        }

        // The tracks of the SDP: one per m= line, its URL from a=control under the Content-Base (or the request URL).
        void ReadTracks(RTSPRequest request, RTSPResponse response)
        {
            SDPMessage sdp = response.Sdp as SDPMessage;
            if (sdp == null)
                return;

            ContentBase contentBase = response.FindHeader(HeaderTypes.CONTENT_BASE) as ContentBase;
            // Content-Base takes precedence over the URL the DESCRIBE was sent to.
            URL baseUrl = contentBase != null && contentBase.Url != null ? contentBase.Url : request.RequestLine.RequestURL;
            SDPAttribute control = sdp.FindAttribute("control");
            SessionInfo.baseURL = baseUrl;
            // A session-level control of "*" or none leaves the aggregate URL equal to the base
            // URL.
            SessionInfo.aggreateURL = control != null && control.KeyValue.Value != "*" ? Resolve(baseUrl, control.KeyValue.Value) : baseUrl;

            lock (_tracks)
            {
                // Each DESCRIBE answer replaces the whole track list.
                _tracks.Clear();
                foreach (BaseField field in sdp.Fields)
                {
                    SDPMedia media = field as SDPMedia;
                    if (media == null)
                        continue;
                    SDPAttribute trackControl = media.FindAttribute("control");
                    RtspTrackInfo track = new RtspTrackInfo();
                    track.mediaAttribute = media;
                    // A media section without a control attribute is played through the aggregate
                    // URL.
                    track.trackURL = trackControl == null ? SessionInfo.aggreateURL : Resolve(baseUrl, trackControl.KeyValue.Value);
                    _tracks.Add(track);
                }
            }
        }

        static URL Resolve(URL baseUrl, string control)
        {
            if (IsAbsolute(control))
                return new URL(control);
            string b = baseUrl.ToString();
            return new URL(b + (b.EndsWith("/") ? "" : "/") + control);
        }

        static bool IsAbsolute(string url)
        {
            return url.StartsWith("rtsp://", StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        void Log(string text)
        {
            // Debug.WriteLine output appears only in builds with DEBUG defined; OnLog gets the
            // text in every build.
            Debug.WriteLine("RTSP " + text);
            if (OnLog != null)
                OnLog(text);
        }
    }
}
