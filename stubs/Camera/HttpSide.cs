// Stand-in of the camera (a device): its web server, the HTTP paths the widgets call.
// POST /home/SlimPlayer.zip answers a zip of the files in the folder it is pointed at (--zip-dir).
// POST /cgi-bin/stw.cgi reads the <GetBackup> time range and answers the SD-card recording of that range, one frame a
// second, in the layout the SDBackup widget expects: [232-byte placeholder][data][232-byte header] with the file size
// (header + data) in header bytes 228-231, or in MEGA mode [AVI data][2048-byte AVI header]. A range with no seconds
// in it answers nothing.
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Camera
{
    class HttpSide : TcpSide
    {
        const int StxHeaderSize = 232;
        const int AviHeaderSize = 2048;
        const int FrameSize = 4096;

        public HttpSide(int port, CameraOptions options, Action<string> log) : base(port, options, log, "HTTP")
        {
        }

        // One request a connection: request line, headers, body (Content-Length), then the answer.
        protected override void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    string[] request = ReadLine(stream).Split(' ');
                    int length = 0;
                    string line;
                    while ((line = ReadLine(stream)) != "")
                    {
                        int colon = line.IndexOf(':');
                        string name = line.Substring(0, colon).Trim().ToLowerInvariant(), value = line.Substring(colon + 1).Trim();
                        if (name == "content-length") length = int.Parse(value);
                        if (name == "expect" && value.ToLowerInvariant() == "100-continue") Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
                    }
                    byte[] body = new byte[length];
                    stream.ReadExactly(body, 0, length);
                    _log("HTTP " + request[0] + " " + request[1] + " (" + length + " bytes)");

                    byte[] answer = null;
                    if (request[0] == "POST" && request[1] == "/home/SlimPlayer.zip") answer = Zip();
                    else if (request[0] == "POST" && request[1] == "/cgi-bin/stw.cgi") answer = Backup(Encoding.UTF8.GetString(body));
                    string status = answer == null ? "404 Not Found" : "200 OK";
                    answer = answer ?? new byte[0];
                    _log("HTTP " + status + " (" + answer.Length + " bytes)");
                    Write(stream, "HTTP/1.1 " + status + "\r\nContent-Type: application/octet-stream\r\nContent-Length: " + answer.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(answer, 0, answer.Length);
                }
                catch (Exception ex)
                {
                    _log("HTTP error: " + ex.Message);
                }
            }
        }

        static string ReadLine(Stream stream)
        {
            StringBuilder sb = new StringBuilder();
            int c;
            while ((c = stream.ReadByte()) >= 0 && c != '\n')
            {
                if (c != '\r') sb.Append((char)c);
            }
            if (c < 0 && sb.Length == 0) throw new EndOfStreamException("connection closed");
            return sb.ToString();
        }

        static void Write(Stream stream, string text)
        {
            byte[] b = Encoding.ASCII.GetBytes(text);
            stream.Write(b, 0, b.Length);
        }

        byte[] Zip()
        {
            if (_options.ZipDir == null || !Directory.Exists(_options.ZipDir)) return null;
            MemoryStream zip = new MemoryStream();
            ZipFile.CreateFromDirectory(_options.ZipDir, zip);
            return zip.ToArray();
        }

        // <GetBackup><StartTime><Year>..</Year><Month>..</Month><Day>..</Day><Hour>..</Hour><Min>..</Min><Sec>..</Sec>
        // </StartTime><EndTime>…</EndTime></GetBackup>
        byte[] Backup(string xml)
        {
            XElement root = XElement.Parse(xml);
            DateTime from = Time(root.Element("StartTime")), to = Time(root.Element("EndTime"));
            int seconds = Math.Max(0, (int)(to - from).TotalSeconds);
            _log("HTTP backup " + from.ToString("s") + " .. " + to.ToString("s") + ": " + seconds + " s");
            if (seconds == 0) return new byte[0];

            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            if (!_options.Mega)
            {
                w.Write(new byte[StxHeaderSize]);
                for (int s = 0; s < seconds; s++) w.Write(Frame(from.AddSeconds(s)));
                byte[] header = new byte[StxHeaderSize];
                Encoding.ASCII.GetBytes("STX " + from.ToString("s") + " " + to.ToString("s")).CopyTo(header, 0);
                BitConverter.GetBytes(StxHeaderSize + seconds * FrameSize).CopyTo(header, 228);
                w.Write(header);
            }
            else
            {
                // the movi list, then the header that gives its size: RIFF AVI, hdrl with avih, JUNK up to 2048 bytes
                w.Write(Encoding.ASCII.GetBytes("LIST"));
                w.Write(4 + seconds * (8 + FrameSize));
                w.Write(Encoding.ASCII.GetBytes("movi"));
                for (int s = 0; s < seconds; s++)
                {
                    w.Write(Encoding.ASCII.GetBytes("00dc"));
                    w.Write(FrameSize);
                    w.Write(Frame(from.AddSeconds(s)));
                }
                int fileSize = AviHeaderSize + (int)ms.Length;
                w.Write(Encoding.ASCII.GetBytes("RIFF"));
                w.Write(fileSize - 8);
                w.Write(Encoding.ASCII.GetBytes("AVI LIST"));
                w.Write(4 + 8 + 56);
                w.Write(Encoding.ASCII.GetBytes("hdrlavih"));
                w.Write(56);
                w.Write(1000000);                   // microseconds a frame
                w.Write(new byte[12]);
                w.Write(seconds);                   // frames
                w.Write(new byte[36]);
                w.Write(Encoding.ASCII.GetBytes("JUNK"));
                w.Write(AviHeaderSize - 88 - 8);
                w.Write(new byte[AviHeaderSize - 88 - 8]);
            }
            w.Flush();
            return ms.ToArray();
        }

        static DateTime Time(XElement e)
        {
            Func<string, int> n = name => int.Parse(e.Element(name).Value, CultureInfo.InvariantCulture);
            return new DateTime(n("Year"), n("Month"), n("Day"), n("Hour"), n("Min"), n("Sec"));
        }

        // The recording of one second: its time, then picture bytes that follow from it.
        static byte[] Frame(DateTime t)
        {
            byte[] frame = new byte[FrameSize];
            for (int i = 0; i < FrameSize; i++) frame[i] = (byte)(t.Ticks / TimeSpan.TicksPerSecond + i);
            Encoding.ASCII.GetBytes(t.ToString("s")).CopyTo(frame, 0);
            return frame;
        }
    }
}
