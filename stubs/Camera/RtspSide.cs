// Stand-in of the camera (a device): its RTSP server (RFC 2326), with RTP and RTCP interleaved on the RTSP connection
// (10.12). rtsp://127.0.0.1:PORT/live holds an H.264 video track (trackID=1, 90 kHz, sprop-parameter-sets of the
// small SPS/PPS below) and a PCMU audio track (trackID=2, payload type 0); any other path is 404. It answers OPTIONS,
// DESCRIBE, SETUP (RTP/AVP/TCP interleaved only), PLAY and PAUSE (of the session or of one track; a Range is answered
// with RTP-Info), GET_PARAMETER and TEARDOWN, checking the Session it handed out. A playing track gets media the
// camera builds, 10 ticks a second: video one access unit a tick (every tenth an IDR: SPS and PPS as single NAL units
// and a 3000-byte IDR slice in FU-A fragments; else a 400-byte P slice as one NAL unit; marker on the last packet),
// audio five 20 ms PCMU packets of a 440 Hz tone (VnpFrames), and an RTCP sender report per track every second. With
// --rtsp-auth USER:PASSWORD a request without valid Digest credentials is answered 401. It logs every request and the
// RTCP the client sends.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Camera
{
    class RtspSide : TcpSide
    {
        public const string Resource = "/live";
        static readonly byte[] Sps = Convert.FromBase64String("Z0IAHvQWJyA=");   // baseline, level 3.0, 176x144
        static readonly byte[] Pps = Convert.FromBase64String("aM48gA==");

        public RtspSide(int port, CameraOptions options, Action<string> log) : base(port, options, log, "RTSP")
        {
        }

        protected override void Serve(TcpClient client) { new Connection(this, client).Serve(); }

        class Track
        {
            public int Id, Clock, PayloadType;
            public string Url;
            public int Channel = -1;
            public bool Playing;
            public ushort Sequence = (ushort)Random.Shared.Next(65536);
            public uint Timestamp = (uint)Random.Shared.Next();
            public uint Ssrc = (uint)Random.Shared.Next();
            public uint Packets, Octets;
        }

        class Connection
        {
            readonly RtspSide _side;
            readonly TcpClient _client;
            readonly NetworkStream _stream;
            readonly object _write = new object();
            readonly string _nonce = Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant();
            readonly Track[] _tracks = { new Track { Id = 1, Clock = 90000, PayloadType = 96 }, new Track { Id = 2, Clock = 8000, PayloadType = 0 } };
            string _session;
            Thread _sender;
            int _tick;
            int _toneSample;

            public Connection(RtspSide side, TcpClient client)
            {
                _side = side;
                _client = client;
                _stream = client.GetStream();
            }

            public void Serve()
            {
                try
                {
                    int first;
                    while ((first = _stream.ReadByte()) >= 0)
                    {
                        if (first == '$')
                        {
                            byte[] head = Read(3);
                            Rtcp(head[0], Read(head[1] << 8 | head[2]));
                            continue;
                        }

                        string[] request = ((char)first + ReadLine()).Split(' ');
                        Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        string line;
                        while ((line = ReadLine()) != "")
                        {
                            int colon = line.IndexOf(':');
                            headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                        }
                        string length;
                        if (headers.TryGetValue("Content-Length", out length))
                            Read(int.Parse(length));
                        Answer(request[0], request.Length > 1 ? request[1] : "", headers);
                    }
                }
                catch (Exception e) when (e is System.IO.IOException || e is ObjectDisposedException) { }
                finally
                {
                    lock (_write) _session = null;
                    _client.Close();
                }
            }

            void Answer(string method, string url, Dictionary<string, string> headers)
            {
                string cseq;
                headers.TryGetValue("CSeq", out cseq);
                List<string> lines = new List<string>();
                string body = null;
                int status = Handle(method, url, headers, lines, ref body);

                StringBuilder answer = new StringBuilder("RTSP/1.0 " + status + " " + Reason(status) + "\r\nCSeq: " + cseq + "\r\n");
                foreach (string l in lines)
                    answer.Append(l + "\r\n");
                if (body != null)
                    answer.Append("Content-Type: application/sdp\r\nContent-Length: " + Encoding.UTF8.GetByteCount(body) + "\r\n");
                answer.Append("\r\n" + body);
                Send(Encoding.UTF8.GetBytes(answer.ToString()));
                _side._log("RTSP " + method + " " + url + " CSeq " + cseq + ": " + status);
            }

            int Handle(string method, string url, Dictionary<string, string> headers, List<string> lines, ref string body)
            {
                string auth = _side._options.RtspAuth;
                if (auth != null && !Authorized(method, auth, headers))
                {
                    lines.Add("WWW-Authenticate: Digest realm=\"Camera\", nonce=\"" + _nonce + "\"");
                    return 401;
                }

                Match m = Regex.Match(url, @"^(rtsp://[^/]+)" + Resource + @"/?(trackID=(\d))?$");
                Track track = m.Success && m.Groups[3].Success ? Array.Find(_tracks, t => t.Id.ToString() == m.Groups[3].Value) : null;
                if (method == "OPTIONS")
                {
                    lines.Add("Public: OPTIONS, DESCRIBE, SETUP, PLAY, PAUSE, GET_PARAMETER, TEARDOWN");
                    return 200;
                }
                if (!m.Success || (m.Groups[3].Success && track == null))
                    return 404;

                if (method == "DESCRIBE")
                {
                    lines.Add("Content-Base: " + m.Groups[1].Value + Resource + "/");
                    body = Sdp();
                    return 200;
                }

                string session;
                headers.TryGetValue("Session", out session);
                lock (_write)
                {
                    if (method == "SETUP")
                    {
                        string transport;
                        headers.TryGetValue("Transport", out transport);
                        Match channels = Regex.Match(transport ?? "", @"RTP/AVP/TCP.*interleaved=(\d+)-(\d+)");
                        if (track == null)
                            return 459;     // Aggregate Operation Not Allowed
                        if (!channels.Success)
                            return 461;
                        if (session != null && session != _session)
                            return 454;
                        _session = _session ?? Random.Shared.Next(10000000, 99999999).ToString();
                        track.Channel = int.Parse(channels.Groups[1].Value);
                        track.Url = url;
                        lines.Add("Transport: RTP/AVP/TCP;unicast;interleaved=" + channels.Groups[1].Value + "-" + channels.Groups[2].Value + ";ssrc=" + track.Ssrc.ToString("X8"));
                        lines.Add("Session: " + _session + ";timeout=60");
                        return 200;
                    }

                    if (method != "PLAY" && method != "PAUSE" && method != "GET_PARAMETER" && method != "TEARDOWN")
                        return 405;
                    if (_session == null || session != _session)
                        return 454;
                    lines.Add("Session: " + _session);
                    List<Track> set = new List<Track>(Array.FindAll(_tracks, t => t.Channel >= 0 && (track == null || t == track)));

                    if (method == "PLAY")
                    {
                        string range;
                        if (headers.TryGetValue("Range", out range))
                            lines.Add("Range: " + range);
                        List<string> info = set.ConvertAll(t => "url=" + t.Url + ";seq=" + t.Sequence + ";rtptime=" + t.Timestamp);
                        if (info.Count > 0)
                            lines.Add("RTP-Info: " + string.Join(",", info));
                        set.ForEach(t => t.Playing = true);
                        if (_sender == null)
                        {
                            _sender = new Thread(SendMedia) { IsBackground = true, Name = "camera RTP" };
                            _sender.Start();
                        }
                    }
                    else if (method == "PAUSE")
                        set.ForEach(t => t.Playing = false);
                    else if (method == "TEARDOWN")
                    {
                        foreach (Track t in _tracks) { t.Playing = false; t.Channel = -1; }
                        _session = null;
                    }
                    return 200;
                }
            }

            bool Authorized(string method, string auth, Dictionary<string, string> headers)
            {
                string value;
                if (!headers.TryGetValue("Authorization", out value) || !value.StartsWith("Digest "))
                    return false;
                Dictionary<string, string> p = new Dictionary<string, string>();
                foreach (Match m in Regex.Matches(value, "(\\w+)=\"([^\"]*)\""))
                    p[m.Groups[1].Value] = m.Groups[2].Value;
                string[] user = auth.Split(':', 2);
                string expected = Md5(Md5(user[0] + ":Camera:" + user[1]) + ":" + _nonce + ":" + Md5(method + ":" + p.GetValueOrDefault("uri")));
                return p.GetValueOrDefault("username") == user[0] && p.GetValueOrDefault("nonce") == _nonce && p.GetValueOrDefault("response") == expected;
            }

            static string Md5(string s) { return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(s))).ToLowerInvariant(); }

            static string Sdp()
            {
                return string.Join("\r\n",
                    "v=0",
                    "o=- 1 1 IN IP4 127.0.0.1",
                    "s=Camera live",
                    "c=IN IP4 0.0.0.0",
                    "t=0 0",
                    "a=control:*",
                    "a=range:npt=0-",
                    "m=video 0 RTP/AVP 96",
                    "a=rtpmap:96 H264/90000",
                    "a=fmtp:96 packetization-mode=1;profile-level-id=42001E;sprop-parameter-sets="
                        + Convert.ToBase64String(Sps) + "," + Convert.ToBase64String(Pps),
                    "a=control:trackID=1",
                    "a=trackID:1",
                    "m=audio 0 RTP/AVP 0",
                    "a=rtpmap:0 PCMU/8000",
                    "a=control:trackID=2",
                    "a=trackID:2",
                    "");
            }

            static string Reason(int status)
            {
                switch (status)
                {
                    case 200: return "OK";
                    case 401: return "Unauthorized";
                    case 404: return "Not Found";
                    case 405: return "Method Not Allowed";
                    case 454: return "Session Not Found";
                    case 459: return "Aggregate Operation Not Allowed";
                    default: return "Unsupported Transport";
                }
            }

            // The media of the playing tracks, one tick every 100 ms, while the connection stands.
            void SendMedia()
            {
                try
                {
                    while (_client.Connected)
                    {
                        lock (_write)
                        {
                            if (_session == null)
                            {
                                _sender = null;
                                return;
                            }
                            foreach (Track t in _tracks)
                            {
                                if (!t.Playing)
                                    continue;
                                if (t.Id == 1)
                                    SendVideo(t);
                                else
                                    for (int i = 0; i < 5; i++)
                                        Rtp(t, VnpFrames.Tone(ref _toneSample, 160), true, 160);
                                if (_tick % 10 == 0)
                                    SenderReport(t);
                            }
                            _tick++;
                        }
                        Thread.Sleep(100);
                    }
                }
                catch (Exception e) when (e is System.IO.IOException || e is ObjectDisposedException) { }
            }

            void SendVideo(Track t)
            {
                List<byte[]> nals = new List<byte[]>();
                if (_tick % 10 == 0)
                    nals.AddRange(new[] { Sps, Pps, Slice(0x65, 3000) });
                else
                    nals.Add(Slice(0x41, 400));

                for (int n = 0; n < nals.Count; n++)
                {
                    byte[] nal = nals[n];
                    bool last = n == nals.Count - 1;
                    if (nal.Length <= 1400)
                    {
                        Rtp(t, nal, last, 0);
                        continue;
                    }
                    for (int offset = 1; offset < nal.Length; offset += 1400)
                    {
                        int size = Math.Min(1400, nal.Length - offset);
                        byte[] fu = new byte[2 + size];
                        fu[0] = (byte)(nal[0] & 0xe0 | 28);
                        fu[1] = (byte)((offset == 1 ? 0x80 : 0) | (offset + size == nal.Length ? 0x40 : 0) | nal[0] & 0x1f);
                        Array.Copy(nal, offset, fu, 2, size);
                        Rtp(t, fu, last && offset + size == nal.Length, 0);
                    }
                }
                t.Timestamp += 9000;
            }

            byte[] Slice(byte header, int size)
            {
                byte[] b = new byte[size];
                b[0] = header;
                for (int i = 1; i < size; i++)
                    b[i] = (byte)(_tick + i | 1);
                return b;
            }

            void Rtp(Track t, byte[] payload, bool marker, uint duration)
            {
                byte[] p = new byte[12 + payload.Length];
                p[0] = 0x80;
                p[1] = (byte)((marker ? 0x80 : 0) | t.PayloadType);
                p[2] = (byte)(t.Sequence >> 8);
                p[3] = (byte)t.Sequence;
                Put(p, 4, t.Timestamp);
                Put(p, 8, t.Ssrc);
                Array.Copy(payload, 0, p, 12, payload.Length);
                Interleave(t.Channel, p);
                t.Sequence++;
                t.Timestamp += duration;
                t.Packets++;
                t.Octets += (uint)payload.Length;
            }

            void SenderReport(Track t)
            {
                TimeSpan ntp = DateTime.UtcNow - new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                byte[] sr = new byte[28];
                sr[0] = 0x80;
                sr[1] = 200;
                sr[3] = 6;
                Put(sr, 4, t.Ssrc);
                Put(sr, 8, (uint)ntp.TotalSeconds);
                Put(sr, 12, (uint)((ntp.TotalSeconds % 1) * 4294967296.0));
                Put(sr, 16, t.Timestamp);
                Put(sr, 20, t.Packets);
                Put(sr, 24, t.Octets);
                Interleave(t.Channel + 1, sr);
            }

            void Interleave(int channel, byte[] data)
            {
                byte[] frame = new byte[4 + data.Length];
                frame[0] = (byte)'$';
                frame[1] = (byte)channel;
                frame[2] = (byte)(data.Length >> 8);
                frame[3] = (byte)data.Length;
                Array.Copy(data, 0, frame, 4, data.Length);
                Send(frame);
            }

            static void Put(byte[] b, int offset, uint value)
            {
                b[offset] = (byte)(value >> 24);
                b[offset + 1] = (byte)(value >> 16);
                b[offset + 2] = (byte)(value >> 8);
                b[offset + 3] = (byte)value;
            }

            // RTCP of the client's on an interleaved channel: the packet types are logged (RR: receiver report).
            void Rtcp(int channel, byte[] data)
            {
                List<string> types = new List<string>();
                for (int i = 0; i + 4 <= data.Length; i += 4 * ((data[i + 2] << 8 | data[i + 3]) + 1))
                    types.Add(data[i + 1] == 201 ? "RR" : data[i + 1].ToString(CultureInfo.InvariantCulture));
                _side._log("RTCP " + string.Join(" ", types) + " on channel " + channel);
            }

            void Send(byte[] data)
            {
                lock (_write)
                    _stream.Write(data, 0, data.Length);
            }

            byte[] Read(int count)
            {
                byte[] b = new byte[count];
                _stream.ReadExactly(b, 0, count);
                return b;
            }

            string ReadLine()
            {
                StringBuilder line = new StringBuilder();
                int c;
                while ((c = _stream.ReadByte()) >= 0 && c != '\n')
                    line.Append((char)c);
                if (c < 0)
                    throw new System.IO.IOException("connection closed");
                return line.ToString().TrimEnd('\r');
            }
        }
    }
}
