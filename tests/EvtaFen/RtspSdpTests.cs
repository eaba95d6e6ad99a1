/*
 * Checks that RTSP and SDP text parsed by RTSPMessage and SDPMessage comes out as typed headers,
 * fields and media, and that ToString writes the input back byte for byte. Further tests build
 * requests and status lines in code, create an SDP offer, and feed malformed lines, which either
 * refuse the whole message or drop just the bad line.
 */
using System;
using System.Text.RegularExpressions;
using EvtaFen.Protocols.Streaming.Rtsp;
using EvtaFen.Protocols.Streaming.Sdp;
using Xunit;

namespace Tests.EvtaFen
{
    public class RtspSdpTests
    {
        /// <summary>
        /// Every line ends in CRLF, so a final "" adds the empty line that closes an RTSP header
        /// block. For example, Lines("a", "") gives "a\r\n\r\n".
        /// </summary>
        static string Lines(params string[] lines)
        {
            return string.Join("\r\n", lines) + "\r\n";
        }

        /// <summary>
        /// Session-level lines come first. Each line after an m= line belongs to that media. Tests
        /// index Fields by line position, so the order matters.
        /// </summary>
        static readonly string Sdp = Lines(
            "v=0",
            "o=- 1234 1 IN IP4 127.0.0.1",
            "s=Camera",
            "i=Live view",
            "c=IN IP4 0.0.0.0",
            "b=AS:1000",
            "t=0 0",
            "a=control:*",
            "a=range:npt=0-",
            "m=video 0 RTP/AVP 96",
            "b=AS:800",
            "a=rtpmap:96 H264/90000",
            "a=fmtp:96 packetization-mode=1;profile-level-id=42001f;sprop-parameter-sets=Z0IAH5WoFAFuQA==,aM48gA==",
            "a=control:trackID=1",
            "a=recvonly",
            "m=audio 0 RTP/AVP 0 8",
            "a=rtpmap:0 PCMU/8000",
            "a=control:trackID=2");

        [Fact]
        public void ParsesRequestsAndResponsesAndWritesThemBackUnchanged()
        {
            string setup = Lines(
                "SETUP rtsp://127.0.0.1:8554/live/trackID=1 RTSP/1.0",
                "CSeq: 3",
                "Transport: RTP/AVP/TCP;unicast;interleaved=0-1",
                "User-Agent: EvtaFen",
                "");
            RTSPMessage request = new RTSPMessage();
            // Parse picks the request class from the method name, so SETUP gives an RTSPSetup.
            Assert.True(request.Parse(setup));
            Assert.IsType<RTSPSetup>(request.Request);
            Assert.Equal("rtsp://127.0.0.1:8554/live/trackID=1", request.Request.RequestLine.RequestURL.ToString());
            Assert.Equal(3, request.Request.GetCSeq().Sequence);
            Assert.Equal("0-1", ((Transport)request.Request.FindHeader(HeaderTypes.TRANSPORT)).Interleaved);
            // The round trip must keep header order and spelling exactly.
            Assert.Equal(setup, request.ToString());

            string describe = Lines(
                "RTSP/1.0 200 OK",
                "CSeq: 2",
                "Content-Base: rtsp://127.0.0.1:8554/live/",
                "Content-Type: application/sdp",
                "Content-Length: " + Sdp.Length,
                "") + Sdp;
            RTSPMessage response = new RTSPMessage();
            Assert.True(response.Parse(describe));
            Assert.True(response.Response.IsOK);
            Assert.Equal(Sdp.Length, ((ContentLength)response.Response.FindHeader(HeaderTypes.CONTENT_LENGTH)).Length);
            Assert.Equal("rtsp://127.0.0.1:8554/live/", ((ContentBase)response.Response.FindHeader(HeaderTypes.CONTENT_BASE)).Url.ToString());
            Assert.Equal("audio", ((SDPMessage)response.Response.Sdp).FindMedia("audio").Media);
            Assert.Equal(describe, response.ToString());

            // RTP-Info lists two tracks separated by a comma, each with url, seq and rtptime.
            // Session carries a timeout parameter. X-Camera is a header the parser has no type
            // for.
            string play = Lines(
                "RTSP/1.0 200 OK",
                "CSeq: 5",
                "Session: 4711;timeout=60",
                "RTP-Info: url=rtsp://127.0.0.1:8554/live/trackID=1;seq=100;rtptime=9000,url=rtsp://127.0.0.1:8554/live/trackID=2;seq=7;rtptime=160",
                "Location: rtsp://127.0.0.1:8555/live",
                "X-Camera: front door",
                "");
            response = new RTSPMessage();
            Assert.True(response.Parse(play));
            RTPInfo info = (RTPInfo)response.Response.FindHeader(HeaderTypes.RTPINFO);
            Assert.Equal(2, info.Tracks.Count);
            Assert.Equal("rtsp://127.0.0.1:8554/live/trackID=2", info.Tracks[1].Url.ToString());
            Assert.Equal(7, info.Tracks[1].Sequence);
            Assert.Equal(160, info.Tracks[1].RtpTime);
            Session session = (Session)response.Response.FindHeader(HeaderTypes.SESSION);
            // SessionID stays a string, and the timeout is read as seconds.
            Assert.Equal(("4711", 60), (session.SessionID, session.TimeoutSeconds));
            Assert.NotNull(response.Response.FindHeader(HeaderTypes.LOCATION));
            // An unknown header is kept as a generic header, and its name keeps the colon.
            Assert.Equal("X-Camera:", response.Response.get_GenericHeaders(0).HeaderName);
            Assert.Equal(play, response.ToString());
        }

        [Fact]
        public void BuildsEachRequestClassForAUrl()
        {
            URL url = new URL("rtsp://127.0.0.1:8554/live");
            RTSPRequest[] requests =
            {
                new RTSPOptions(url), new RTSPDescribe(url), new RTSPAnnounce(url), new RTSPSetup(url), new RTSPPlay(url),
                new RTSPPause(url), new RTSPTeardown(url), new RTSPGetParameter(url), new RTSPRedirect(url), new RTSPRecord(url)
            };
            int sequence = 1;
            foreach (RTSPRequest built in requests)
            {
                built.AddBaseHeader(new CSeq() { Sequence = sequence });
                string text = built.ToString();
                // Each built request writes its MethodType name, the URL and RTSP/1.0, then only
                // CSeq. The assert shows that the enum member names are the method names on the
                // wire.
                Assert.Equal(Lines(built.MethodType.ToString() + " rtsp://127.0.0.1:8554/live RTSP/1.0", "CSeq: " + sequence, ""), text);

                RTSPMessage parsed = new RTSPMessage();
                Assert.True(parsed.Parse(text));
                Assert.IsType(built.GetType(), parsed.Request);
                Assert.Equal(built.MethodType, parsed.Request.MethodType);
                Assert.Equal(sequence++, parsed.Request.GetCSeq().Sequence);
            }
            // A URL of "*" is written as is, giving the server-wide OPTIONS request.
            Assert.Equal(Lines("OPTIONS * RTSP/1.0", ""), new RTSPOptions(new URL("*")).ToString());
        }

        [Fact]
        public void ResponseHeaderCreateGivesTheStatusLineOfACode()
        {
            // Known codes get their reason phrase, and an unlisted code such as 299 gets
            // "Unknown".
            Assert.Equal("RTSP/1.0 454 Session Not Found\r\n", ResponseHeader.Create(454).ToString());
            Assert.Equal("RTSP/1.0 299 Unknown\r\n", ResponseHeader.Create(299).ToString());

            RTSPResponse response = new RTSPResponse() { ResponseLine = ResponseHeader.Create(200) };
            response.AddBaseHeader(new CSeq() { Sequence = 2 });
            // With hasContent set, ToString writes Content-Length (the body length) and then
            // Content-Type before the body.
            response.hasContent = true;
            // As the later test shows, the first flag of Create asks for a video section and the
            // second for an audio section.
            response.Sdp = SDPMessage.Create(true, false);
            string text = response.ToString();
            string body = response.Sdp.ToString();
            Assert.StartsWith(Lines("RTSP/1.0 200 OK", "CSeq: 2", "Content-Length: " + body.Length, "Content-Type: application/sdp", ""), text);

            RTSPMessage parsed = new RTSPMessage();
            Assert.True(parsed.Parse(text));
            Assert.Equal(200, parsed.Response.ResponseLine.ResponseCode);
            Assert.Equal(body, parsed.Response.Sdp.ToString());
        }

        [Fact]
        public void ParsesAnSdpAndWritesItBackUnchanged()
        {
            SDPMessage sdp = new SDPMessage();
            Assert.True(sdp.Parse(Sdp));

            // Fields follow line order: index 1 is the o= line, 4 the c= line and 5 the b= line.
            SDPOrigin origin = (SDPOrigin)sdp.Fields[1];
            Assert.Equal(new[] { "-", "1234", "1", "IN", "IP4", "127.0.0.1" },
                new[] { origin.Username, origin.SessionID, origin.Version, origin.NetworkType, origin.AddressType, origin.Address });
            SDPConnection connection = (SDPConnection)sdp.Fields[4];
            Assert.Equal("0.0.0.0", connection.Address);
            Assert.Equal("AS", ((SDPBandwidth)sdp.Fields[5]).Modifier);
            // An attribute's KeyValue.Value is the text after "range:".
            Assert.Equal("npt=0-", sdp.FindAttribute("range").KeyValue.Value);

            SDPMedia video = sdp.FindMedia("video");
            Assert.Equal(new[] { "96" }, video.MediaFormats);
            Assert.Equal("800", ((SDPBandwidth)video.SubFields[0]).Value);
            // FindRtpMap picks the rtpmap by payload type, and the encoding name is the Key of its
            // first KeyValueList entry.
            Assert.Equal("H264/90000", video.FindRtpMap("96").KeyValueList[0].Key);
            SDPAttribute fmtp = video.FindAttribute("fmtp");
            // The fmtp value before the space is the payload type. Parameters split on ';', and
            // only the first '=' separates key from value, so the base64 padding stays in the
            // value.
            Assert.Equal("96", fmtp.KeyValue.Value);
            Assert.Equal("42001f", fmtp.FindKeyValue("profile-level-id").Value);
            Assert.Equal("Z0IAH5WoFAFuQA==,aM48gA==", fmtp.FindKeyValue("sprop-parameter-sets").Value);
            Assert.Equal("trackID=1", video.FindAttribute("control").KeyValue.Value);
            // An attribute with no value, such as recvonly, is a property.
            Assert.True(video.FindAttribute("recvonly").IsProperty);

            SDPMedia audio = sdp.FindMedia("audio");
            Assert.Equal(new[] { "0", "8" }, audio.MediaFormats);
            Assert.Equal("PCMU/8000", audio.FindRtpMap("0").KeyValueList[0].Key);

            Assert.Equal(Sdp, sdp.ToString());
        }

        [Fact]
        public void SdpMessageCreateDescribesTheOfferedMedia()
        {
            string sdp = SDPMessage.Create(true, true).ToString();
            // The whole text must match, with nothing before v= and nothing after the audio m=
            // line. SESSION is replaced by a pattern for the digits that Create puts into the
            // origin line.
            Assert.Matches(new Regex(@"^" + Regex.Escape(Lines(
                "v=0",
                "o=- SESSION IN IP4 0.0.0.0",
                "c=IN IP4 0.0.0.0",
                "t=0 0",
                "a=control:*",
                "a=range:npt=0-",
                "m=video 0 RTP/AVP 96",
                "m=audio 0 RTP/AVP 0")).Replace("SESSION", @"\d+ ") + "$"), sdp);

            SDPMessage parsed = new SDPMessage();
            parsed.Parse(sdp);
            Assert.Equal(new[] { "96" }, parsed.FindMedia("video").MediaFormats);
            // Without the first flag, no video section is created.
            Assert.Null(SDPMessage.Create(false, true).FindMedia("video"));
        }

        [Fact]
        public void MalformedLinesAreRefusedOrLeftOut()
        {
            // a request line of an unknown method, or without its URL, refuses the whole message
            Assert.False(new RTSPMessage().Parse(Lines("FETCH rtsp://127.0.0.1/live RTSP/1.0", "CSeq: 1", "")));
            // Without a URL the request line does not parse, and an empty string gives no message
            // at all.
            Assert.False(new RTSPMessage().Parse(Lines("DESCRIBE RTSP/1.0", "CSeq: 1", "")));
            Assert.False(new RTSPMessage().Parse(""));

            // a header whose value does not parse is left out of the message
            RTSPMessage message = new RTSPMessage();
            Assert.True(message.Parse(Lines(
                "RTSP/1.0 200 OK",
                "CSeq: two",
                "RTP-Info: url=rtsp://127.0.0.1/live/trackID=1;seq=1",
                "Session: 1",
                "")));
            // "two" is not a number, so CSeq is dropped. The RTP-Info has no rtptime and is
            // dropped as well, which leaves Session as the only header.
            Assert.Null(message.Response.GetCSeq());
            Assert.Null(message.Response.FindHeader(HeaderTypes.RTPINFO));
            Assert.Equal(1, message.Response.HeaderCount);

            // an SDP line of a type the code does not know is skipped
            SDPMessage sdp = new SDPMessage();
            Assert.True(sdp.Parse(Lines("v=0", "z=0 -1h", "s=Camera")));
            // The unknown z= line is not written back.
            Assert.Equal(Lines("v=0", "s=Camera"), sdp.ToString());
        }
    }
}
