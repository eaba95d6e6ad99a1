/*
 * Holds the per-track entries of an RTP-Info header. Parse cuts the text at commas and has each
 * RTPInfoStreamURL parse one entry. ToString joins the entries' own ToString results with commas.
 */
using System.Collections.Generic;

namespace EvtaFen.Protocols.Streaming.Rtsp
{
    //RTP-Info: url=rtsp://foo.com/bar.avi/streamid=0;seq=45102;rtptime=12345,url=rtsp://foo.com/bar.avi/streamid=1;seq=30211;rtptime=2345
    public class RTPInfo : BaseHeader
    {
        public RTPInfo()
        {
            HeaderType = HeaderTypes.RTPINFO;
        }

        /// <summary>
        /// Parse only appends to this list, so parsing a second line adds its entries to those
        /// already here.
        /// </summary>
        private List<RTPInfoStreamURL> _Tracks = new List<RTPInfoStreamURL>();

        public List<RTPInfoStreamURL> Tracks
        {
            get { return _Tracks; }
        }

        public override string ToString()
        {
            return string.Format("RTP-Info: {0}{1}", string.Join(",", _Tracks), ParserHelper.CarriageReturnLineFeed);
        }

        public override bool Parse(string line)
        {
            int start = 0;
            string content = ParserHelper.NextStringByToken(line, ref start, ParserHelper.CarriageReturn);

            // Empty text still yields one empty entry for RTPInfoStreamURL.Parse. Parsing stops at
            // the first entry that fails, and the entries before it stay in the list.
            foreach (string spec in content.Split(','))
            {
                RTPInfoStreamURL track = new RTPInfoStreamURL();
                if (!track.Parse(spec.Trim()))
                    return false;
                _Tracks.Add(track);
            }
            return true;
        }
    }
}
