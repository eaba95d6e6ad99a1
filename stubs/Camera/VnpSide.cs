// Stand-in of the camera (a device): its VNP side, the protocol VNPClient (007_TortaVia) speaks, on one TCP port of
// 127.0.0.1. All sockets of a client come to that port. The device socket logs in with a user name and password
// XOR-ed with VNPEncryption's keystream (its keys are all zero): answered 0 with the camera's ObjectID and a device
// session id, else RES_LOGIN_INVAILID_ID / _PASSWORD. The media (pair 100), firmware (150) and talk (200) sockets pair
// themselves with that session id; the answers go on the device socket. There it answers media requests (a new
// media session each; live frames start half a second after the answer, playback frames on SEARCH PLAY from the time
// given, until the end time), heartbeats, PTZ / preset / tour / area-zoom commands (it keeps its presets, each with
// the area-zoom position it was added at, and that position), temperature requests (colder than HeaterTemperature, it
// answers a live media request with its temperature instead of streaming), and sends device events on request. Media:
// 10 video frames a second in the codec of the profile asked for, 50 ms of G.711 µ-law a packet (VnpFrames). It counts
// talk packets and acknowledges a firmware file as its bytes come in. It logs every command.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Camera
{
    class VnpSide : TcpSide
    {
        const int HeaderSize = 40, MediaHeaderSize = 12;
        const int Login = 1, MediaRequest = 8, SearchControl = 10, DeviceEvent = 11, Ptz = 13, Preset = 15,
            Heartbeat = 40, PairConns = 45, ProprietaryMsg = 46, AreaZoom = 109;
        const int ResInvalidCommand = 0x1005, ResBadRequest = 0x1008, ResInvalidRange = 0x100C,
            ResLoginInvalidId = 0x1101, ResLoginInvalidPassword = 0x1102, ResUnsupportedMediaType = 0x1151;
        const int HeaterTemperature = -10;          // °C: colder than this, the camera warms up before it streams
        static readonly byte[] Empty = new byte[0];
        static readonly string[] PtzNames = { "0", "UP", "DOWN", "LEFT", "RIGHT", "UP_LEFT", "UP_RIGHT", "DOWN_LEFT",
            "DOWN_RIGHT", "ZOOM_IN", "ZOOM_OUT", "STOP", "FOCUS_NEAR", "FOCUS_FAR" };
        static readonly string[] PresetNames = { "0", "MOVE", "ADD", "DELETE", "DELETE_ALL", "GETLIST" };
        static readonly Dictionary<int, string> Tours = new Dictionary<int, string> { { 16, "AUTOPAN" }, { 17, "SCAN" }, { 18, "PATTERN" } };

        readonly byte[] _objectID = Encoding.ASCII.GetBytes("VNPCAMERA1");
        readonly List<TcpClient> _clients = new List<TcpClient>();
        readonly List<Session> _sessions = new List<Session>();
        readonly SortedDictionary<int, Tuple<string, int[]>> _presets = new SortedDictionary<int, Tuple<string, int[]>>();
        readonly int[] _position = new int[3];      // area zoom: x, y, zoom
        int _lastSessionID, _lastMediaSessionID = 1000;

        class Session
        {
            public int ID;
            public TcpClient Control, Media, Talk, Firmware;
            public int TalkID, FirmwareID;
            public Streamer Stream;
        }

        class Streamer
        {
            public int ID, Codec, Frames;
            public bool Video, Audio;
            public DateTime? From, To;              // a playback's range
            public volatile bool Running;
            public Thread Thread;
        }

        public VnpSide(int port, CameraOptions options, Action<string> log) : base(port, options, log, "VNP")
        {
        }

        // The camera goes away: every socket closes.
        public override void Stop()
        {
            base.Stop();
            lock (_clients)
            {
                foreach (TcpClient client in _clients)
                {
                    try { client.Client?.Shutdown(SocketShutdown.Both); } catch (SocketException) { } catch (ObjectDisposedException) { }
                    client.Close();
                }
            }
        }

        // A device event (EventType, alarm port) to every client logged in.
        public void SendEvent(int type, int port)
        {
            byte[] evt = new byte[8];
            BitConverter.GetBytes((ushort)type).CopyTo(evt, 0);
            BitConverter.GetBytes(port).CopyTo(evt, 4);
            _log("VNP DEVICE_EVENT " + type + " port " + port);
            lock (_sessions)
            {
                foreach (Session s in _sessions)
                {
                    try { Answer(s, DeviceEvent, 0, 0, evt, 0, 3); }
                    catch (IOException) { }
                    catch (ObjectDisposedException) { }
                    catch (InvalidOperationException) { }
                }
            }
        }

        // The first message tells a device socket (LOGIN) from a paired one (PAIR_CONNS).
        protected override void Serve(TcpClient client)
        {
            lock (_clients) _clients.Add(client);
            Session session = null;
            try
            {
                NetworkStream stream = client.GetStream();
                byte[] header = new byte[HeaderSize];
                while (ReadFully(stream, header))
                {
                    byte[] payload = new byte[BitConverter.ToInt32(header, 23)];
                    if (!ReadFully(stream, payload))
                        break;
                    if (session == null && header[20] == Login)
                        session = LogIn(client, payload);
                    else if (session == null && header[20] == PairConns)
                    {
                        Pair(client, header);
                        break;
                    }
                    else if (session != null)
                        Command(session, header, payload);
                    else
                        _log("VNP command " + header[20] + " before login: ignored");
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            catch (InvalidOperationException) { }
            if (session != null)
                Close(session);
            lock (_clients) _clients.Remove(client);
            client.Close();
        }

        static bool ReadFully(Stream stream, byte[] buffer)
        {
            return stream.ReadAtLeast(buffer, buffer.Length, false) == buffer.Length;
        }

        // [VNPHeader][payload] on the session's device socket; direction 2 an answer, 3 a notice
        void Answer(Session s, int command, int sub, int code, byte[] payload, int pair = 0, int direction = 2)
        {
            byte[] message = new byte[HeaderSize + payload.Length];
            message[0] = (byte)direction;
            _objectID.CopyTo(message, 5);
            BitConverter.GetBytes((ushort)s.ID).CopyTo(message, 15);
            message[20] = (byte)command;
            message[21] = (byte)sub;
            BitConverter.GetBytes(payload.Length).CopyTo(message, 23);
            message[36] = (byte)pair;
            BitConverter.GetBytes((short)code).CopyTo(message, 38);
            payload.CopyTo(message, HeaderSize);
            lock (s)
                s.Control.GetStream().Write(message, 0, message.Length);
        }

        // The login's user name and password: 21 bytes each, XOR-ed with VNPEncryption's keystream (all-zero keys).
        static string Decrypt(byte[] payload, int offset)
        {
            byte[] text = new byte[21];
            byte checkSum = 0;
            for (int i = 0; i < text.Length; i++)
            {
                text[i] = (byte)(payload[offset + i] ^ checkSum);
                checkSum = (byte)((checkSum << 1) + ((checkSum & 0x80) == 0 ? 1 : 0));
            }
            return Encoding.UTF8.GetString(text).TrimEnd('\0');
        }

        Session LogIn(TcpClient client, byte[] payload)
        {
            string user = Decrypt(payload, 0), password = Decrypt(payload, 21);
            int code = user != _options.User ? ResLoginInvalidId : password != _options.Password ? ResLoginInvalidPassword : 0;
            Session s = new Session { Control = client };
            if (code == 0)
            {
                lock (_sessions)
                {
                    s.ID = ++_lastSessionID;
                    _sessions.Add(s);
                }
            }
            _log("VNP LOGIN " + user + (code == 0 ? ": session " + s.ID : ": refused, code 0x" + code.ToString("x")));
            Answer(s, Login, 0, code, Empty);
            return code == 0 ? s : null;
        }

        void Close(Session s)
        {
            lock (_sessions) _sessions.Remove(s);
            StopStream(s);
            foreach (TcpClient paired in new[] { s.Media, s.Talk, s.Firmware })
            {
                if (paired != null)
                    paired.Close();
            }
            _log("VNP session " + s.ID + " closed");
        }

        void Pair(TcpClient client, byte[] header)
        {
            int pair = header[36], id = BitConverter.ToUInt16(header, 15);
            Session s;
            lock (_sessions) s = _sessions.Find(x => x.ID == id);
            string name = pair == 100 ? "media" : pair == 150 ? "firmware" : pair == 200 ? "talk" : null;
            _log("VNP PAIR_CONNS " + pair + " session " + id + (s == null || name == null ? ": refused" : ": " + name + " socket"));
            if (s == null || name == null)
                return;
            if (pair == 100) s.Media = client;
            else if (pair == 150) s.Firmware = client;
            else s.Talk = client;
            Answer(s, PairConns, 0, 0, Empty, pair);
            try
            {
                NetworkStream stream = client.GetStream();
                if (pair == 150)
                    ReceiveFirmware(s, stream);
                else if (pair == 200)
                    ReceiveTalk(s, stream);
                else
                    while (stream.Read(new byte[256], 0, 256) > 0) { }
            }
            finally
            {
                _log("VNP " + name + " socket of session " + id + " closed");
            }
        }

        void Command(Session s, byte[] header, byte[] payload)
        {
            int command = header[20], sub = header[21];
            if (command == MediaRequest)
                Media(s, payload);
            else if (command == SearchControl)
                Search(s, payload);
            else if (command == Heartbeat)
            {
                _log("VNP HEARTBEAT session " + s.ID);
                Answer(s, Heartbeat, 0, 0, Empty);
            }
            else if (command == Ptz && sub < PtzNames.Length)
            {
                _log("VNP PTZ " + PtzNames[sub] + " " + BitConverter.ToInt32(payload, 0));
                Answer(s, Ptz, sub, 0, Empty);
            }
            else if (command == Preset && sub < PresetNames.Length)
                PresetCommand(s, sub, payload);
            else if (Tours.ContainsKey(command) && (sub == 6 || sub == 7))
            {
                _log("VNP " + Tours[command] + (sub == 6 ? " START" : " STOP"));
                Answer(s, command, sub, 0, Empty);
            }
            else if (command == ProprietaryMsg && payload.Length > 0 && payload[0] == 9)
            {
                _log("VNP PROPRIETARY_MSG temperature " + _options.Temperature + " C");
                Answer(s, ProprietaryMsg, sub, 0, Temperature());
            }
            else if (command == AreaZoom && (sub == 1 || sub == 2 || sub == 5))
                AreaZoomCommand(s, sub, payload);
            else
            {
                _log("VNP command " + command + "/" + sub + ": not supported");
                Answer(s, command, sub, ResInvalidCommand, Empty);
            }
        }

        byte[] Temperature()
        {
            byte[] message = new byte[10];                            // CAMERA_TEMPERATURE, current, base
            message[0] = 9;
            BitConverter.GetBytes(20000 + _options.Temperature * 100).CopyTo(message, 2);
            BitConverter.GetBytes(20000 + HeaterTemperature * 100).CopyTo(message, 6);
            return message;
        }

        // VNPMediaRequest: [1] mode, [2] pair, [3] profile, [14..49] start, [50..85] end, [96..99] media session id
        void Media(Session s, byte[] p)
        {
            int mode = p[1], pair = p[2], profile = p[3];
            if (mode == 0)
            {
                int id = BitConverter.ToInt32(p, 96);
                _log("VNP MEDIA_REQUEST close media session " + id);
                if (s.Stream != null && s.Stream.ID == id)
                    StopStream(s);
                return;                                               // a close is not answered
            }
            int code = 0, mediaID = Interlocked.Increment(ref _lastMediaSessionID);
            string what;
            if (pair == 100)
            {
                StopStream(s);
                bool search = (mode & 48) != 0;
                int codec = profile <= _options.Profiles.Length ? _options.Profiles[Math.Max(profile, 1) - 1] : 0;
                Streamer st = new Streamer { ID = mediaID, Codec = codec, Video = (mode & 17) != 0, Audio = (mode & 34) != 0 };
                if (search)
                {
                    st.From = Time(p, 14);
                    st.To = Time(p, 50);
                }
                code = s.Media == null ? ResBadRequest : codec == 0 ? ResUnsupportedMediaType
                    : search && (st.From == null || st.To == null) ? ResInvalidRange : 0;
                what = (search ? "playback " + Text(st.From) + " - " + Text(st.To) : "live") + " profile " + profile + " codec " + codec
                    + (st.Video ? " video" : "") + (st.Audio ? " audio" : "");
                if (code == 0 && !search && _options.Temperature < HeaterTemperature)
                {
                    _log("VNP MEDIA_REQUEST mode " + mode + " " + what + ": too cold, PROPRIETARY_MSG temperature " + _options.Temperature + " C");
                    Answer(s, ProprietaryMsg, 0, 0, Temperature());
                    return;
                }
                if (code == 0)
                    s.Stream = st;
                if (code == 0 && !search)
                    StartStream(s, st, DateTime.Now, 500);
            }
            else
            {
                what = pair == 200 ? "talk" : pair == 150 ? "firmware" : "pair " + pair;
                code = (pair == 200 ? s.Talk : pair == 150 ? s.Firmware : null) == null ? ResBadRequest : 0;
                if (pair == 200) s.TalkID = mediaID;
                if (pair == 150) s.FirmwareID = mediaID;
            }
            _log("VNP MEDIA_REQUEST mode " + mode + " " + what + (code == 0 ? ": media session " + mediaID : ": refused"));
            byte[] answer = (byte[])p.Clone();
            BitConverter.GetBytes(mediaID).CopyTo(answer, 96);
            Answer(s, MediaRequest, 0, code, code == 0 ? answer : Empty);
        }

        // struct tm: Int32 sec, min, hour, mday, mon (0-11), year (from 1900)
        static DateTime? Time(byte[] p, int offset)
        {
            int[] tm = new int[6];
            Buffer.BlockCopy(p, offset, tm, 0, 24);
            try { return new DateTime(tm[5] + 1900, tm[4] + 1, tm[3], tm[2], tm[1], tm[0]); }
            catch (ArgumentOutOfRangeException) { return null; }
        }

        static string Text(DateTime? time) { return time == null ? "(no time)" : time.Value.ToString("s"); }

        // VNPSearchControl: [0] STOP 1 / PLAY 2, [4..7] media session id, [8..43] time
        void Search(Session s, byte[] p)
        {
            int command = p[0], id = BitConverter.ToInt32(p, 4);
            DateTime? time = Time(p, 8);
            Streamer st = s.Stream;
            int code = st == null || st.ID != id || st.From == null ? ResBadRequest
                : command == 2 && time == null ? ResInvalidRange : command == 1 || command == 2 ? 0 : ResInvalidCommand;
            _log("VNP SEARCH_CONTROL " + (command == 2 ? "PLAY " + Text(time) : command == 1 ? "STOP" : command.ToString())
                + " media session " + id + (code == 0 ? "" : ": refused"));
            if (code == 0)
                StopStream(s);
            if (code == 0 && command == 2)
                StartStream(s, st, time.Value, 0);
            Answer(s, SearchControl, 0, code, p);
        }

        void StartStream(Session s, Streamer st, DateTime from, int delay)
        {
            st.Running = true;
            st.Frames = 0;
            st.Thread = new Thread(() => Stream(s, st, from, delay)) { IsBackground = true, Name = "camera VNP media" };
            st.Thread.Start();
        }

        void StopStream(Session s)
        {
            Streamer st = s.Stream;
            if (st == null || !st.Running)
                return;
            st.Running = false;
            if (st.Thread != Thread.CurrentThread)
                st.Thread.Join();
            _log("VNP media session " + st.ID + " stopped after " + st.Frames + " video frames");
        }

        // Every 50 ms 400 bytes of audio, every other time a video frame: [VNPMediaHeader][Media*Header][data].
        void Stream(Session s, Streamer st, DateTime from, int delay)
        {
            Thread.Sleep(delay);
            int sample = 0;
            try
            {
                NetworkStream media = s.Media.GetStream();
                for (int n = 0; st.Running; n++)
                {
                    DateTime time = st.From == null ? DateTime.Now : from.AddMilliseconds(n * 50);
                    if (st.To != null && time > st.To)
                    {
                        _log("VNP media session " + st.ID + " reached " + Text(st.To));
                        st.Running = false;
                        break;
                    }
                    if (st.Audio)
                    {
                        byte[] audio = VnpFrames.Tone(ref sample, 400, _options.Audio), header = new byte[12];
                        header[0] = (byte)_options.Audio;
                        BitConverter.GetBytes(audio.Length).CopyTo(header, 4);
                        BitConverter.GetBytes(n * 50).CopyTo(header, 8);
                        Send(media, st.ID, 2, header, audio);
                    }
                    if (st.Video && n % 2 == 0)
                    {
                        int index = st.Frames++ % VnpFrames.Gop;
                        byte[] frame = VnpFrames.Video(st.Codec, index), header = new byte[24];
                        header[0] = (byte)st.Codec;
                        header[1] = (byte)(index == 0 || st.Codec == VnpFrames.Mjpeg ? 1 : 2);    // I / P
                        BitConverter.GetBytes(frame.Length).CopyTo(header, 4);
                        header[8] = VnpFrames.Gop;
                        BitConverter.GetBytes(n * 50).CopyTo(header, 12);
                        BitConverter.GetBytes((ushort)time.Year).CopyTo(header, 16);
                        new byte[] { (byte)time.Month, (byte)time.Day, (byte)time.Hour, (byte)time.Minute, (byte)time.Second }.CopyTo(header, 18);
                        Send(media, st.ID, 1, header, frame);
                    }
                    Thread.Sleep(50);
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            catch (InvalidOperationException) { }
        }

        static void Send(Stream stream, int mediaID, int mediaType, byte[] header, byte[] data)
        {
            byte[] packet = new byte[MediaHeaderSize + header.Length + data.Length];
            packet[0] = 2;
            packet[1] = (byte)mediaType;
            BitConverter.GetBytes(mediaID).CopyTo(packet, 4);
            BitConverter.GetBytes(header.Length + data.Length).CopyTo(packet, 8);
            header.CopyTo(packet, MediaHeaderSize);
            data.CopyTo(packet, MediaHeaderSize + header.Length);
            stream.Write(packet, 0, packet.Length);
        }

        // VNPPresetUnit: [10] number, [11..26] name. GETLIST: [0..9] ObjectID, [10] count, then a unit per preset.
        void PresetCommand(Session s, int sub, byte[] p)
        {
            int number = p[10], code = 0;
            string name = Encoding.UTF8.GetString(p, 11, 16).TrimEnd('\0');
            byte[] answer = Empty;
            lock (_presets)
            {
                if (sub == 2)
                    _presets[number] = Tuple.Create(name, (int[])_position.Clone());
                else if ((sub == 1 || sub == 3) && !_presets.ContainsKey(number))
                    code = ResInvalidRange;
                else if (sub == 1)
                    _presets[number].Item2.CopyTo(_position, 0);
                else if (sub == 3)
                    _presets.Remove(number);
                else if (sub == 4)
                    _presets.Clear();
                else if (sub == 5)
                {
                    answer = new byte[11 + 27 * _presets.Count];
                    _objectID.CopyTo(answer, 0);
                    answer[10] = (byte)_presets.Count;
                    int unit = 11;
                    foreach (KeyValuePair<int, Tuple<string, int[]>> preset in _presets)
                    {
                        _objectID.CopyTo(answer, unit);
                        answer[unit + 10] = (byte)preset.Key;
                        Encoding.UTF8.GetBytes(preset.Value.Item1).CopyTo(answer, unit + 11);
                        unit += 27;
                    }
                }
                else
                    code = ResInvalidCommand;
            }
            _log("VNP PRESET " + PresetNames[sub] + (sub <= 3 ? " " + number + " " + name : "") + (code == 0 ? "" : ": refused"));
            Answer(s, Preset, sub, code, answer);
        }

        // GET_POSITION 1; MOVE_POSITION 2 (x, y, zoom); AREA_ZOOMIN 5 (left, top, right, bottom, screen w/h, source w/h):
        // zooms by the screen width over the area's. GET and MOVE are answered [0..9] ObjectID, mode 1, x, y, zoom.
        void AreaZoomCommand(Session s, int sub, byte[] p)
        {
            byte[] answer = Empty;
            lock (_position)
            {
                if (sub == 2)
                    Buffer.BlockCopy(p, 0, _position, 0, 12);
                if (sub == 5)
                    _position[2] = _position[2] * BitConverter.ToInt32(p, 16) / Math.Max(1, BitConverter.ToInt32(p, 8) - BitConverter.ToInt32(p, 0));
                if (sub != 5)
                {
                    answer = new byte[26];
                    _objectID.CopyTo(answer, 0);
                    BitConverter.GetBytes(1).CopyTo(answer, 10);
                    Buffer.BlockCopy(_position, 0, answer, 14, 12);
                }
                _log("VNP AREA_ZOOM " + (sub == 1 ? "GET" : sub == 2 ? "MOVE" : "ZOOMIN") + " x=" + _position[0] + " y=" + _position[1] + " zoom=" + _position[2]);
            }
            Answer(s, AreaZoom, sub, 0, answer);
        }

        // [VNPMediaHeader][VNPFirmwareUploadHeader][VNPFileDataHeader: length][file], acknowledged on the device socket
        // (PROPRIETARY_MSG: message, Int32) as it comes: DOWNLOAD_ACK with the bytes so far, then DOWNLOAD_OK and
        // UPGRADE_OK of the application, or DOWNLOAD_FAIL if the socket closes first.
        void ReceiveFirmware(Session s, NetworkStream stream)
        {
            byte[] header = new byte[MediaHeaderSize + 8];
            if (!ReadFully(stream, header))
                return;
            int length = BitConverter.ToInt32(header, MediaHeaderSize + 4), received = 0, n;
            _log("VNP firmware upload of " + length + " bytes, media session " + BitConverter.ToInt32(header, 4)
                + (BitConverter.ToInt32(header, 4) == s.FirmwareID ? "" : " (unknown)"));
            byte[] chunk = new byte[8192];
            while (received < length && (n = stream.Read(chunk, 0, Math.Min(chunk.Length, length - received))) > 0)
            {
                received += n;
                Upgrade(s, 1, received);
            }
            _log("VNP firmware: " + received + " of " + length + " bytes");
            if (received < length)
                Upgrade(s, 3, 0);
            else
            {
                Upgrade(s, 2, 0);
                Upgrade(s, 6, 2);
            }
        }

        void Upgrade(Session s, int message, int value)
        {
            byte[] answer = new byte[6];
            answer[0] = (byte)message;
            BitConverter.GetBytes(value).CopyTo(answer, 2);
            Answer(s, ProprietaryMsg, 0, 0, answer);
        }

        // [VNPMediaHeader: talk media session, length][µ-law]
        void ReceiveTalk(Session s, NetworkStream stream)
        {
            byte[] header = new byte[MediaHeaderSize];
            while (ReadFully(stream, header))
            {
                byte[] data = new byte[BitConverter.ToInt32(header, 8)];
                if (!ReadFully(stream, data))
                    break;
                int id = BitConverter.ToInt32(header, 4);
                _log("VNP TALK " + data.Length + " bytes, media session " + id + (id == s.TalkID ? "" : " (unknown)"));
            }
        }
    }
}
