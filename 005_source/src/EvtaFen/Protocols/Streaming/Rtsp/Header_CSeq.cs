/*
 * Holds the number of a CSeq header. ToString writes "CSeq: ", the number and CRLF. Parse reads
 * the number from the text that NextStringByToken returns up to CarriageReturn.
 */
namespace EvtaFen.Protocols.Streaming.Rtsp
{
    public class CSeq : BaseHeader
    {
        public CSeq()
        {
            HeaderType = HeaderTypes.CSEQ;
        }

        private int _Sequence;

        public int Sequence
        {
            get { return _Sequence; }
            set { _Sequence = value; }
        }

        public override string ToString()
        {
            return string.Format("CSeq: {0}{1}", _Sequence, ParserHelper.CarriageReturnLineFeed);
        }

        public override bool Parse(string line)
        {
            int start = 0;

            // Leading and trailing spaces are allowed. Text that is not an integer leaves
            // _Sequence at 0 and makes Parse return false.
            return int.TryParse(ParserHelper.NextStringByToken(line, ref start, ParserHelper.CarriageReturn), out _Sequence);
        }
    }
}
