/*
 * Extends 16-bit RTP sequence numbers to 32 bits by counting wraparounds. Each packet is
 * classified as in order, misordered, or a large jump that is accepted only when the next packet
 * follows it.
 */
namespace EvtaFen.Protocols.Streaming.Rtp
{
    public class ExtendedSequenceNumber
    {
        ushort maxDropout;
        ushort maxMisorder;
        uint wrapArounds;

        ushort badSequence, maxSequence;
        uint lastSequence;

        SequenceState state;
        bool firstPacket;
        public ExtendedSequenceNumber()
        {
            maxDropout = 3000;
            maxMisorder = 100;
            wrapArounds = 0;
            badSequence = 0;
            maxSequence = 0;
            firstPacket = true;
        }

        public void SetParameters(ushort maxDropout, ushort maxMisorder)
        {
            this.maxDropout = maxDropout;
            this.maxMisorder = maxMisorder;
        }
        public uint GetNextSequenceNumber(ushort seq)
        {
            if (firstPacket)
            {
                // Seeding maxSequence one below the first number makes the first delta 1, so the
                // first packet is accepted as in order.
                maxSequence = (ushort)(seq - 1);
                firstPacket = false;
            }
            // The delta wraps at 16 bits: with maxSequence 65535 and seq 2, delta is 3, which is
            // under maxDropout, and because seq is below maxSequence a wraparound is counted.
            ushort delta = (ushort)(seq - maxSequence);

            if (delta < maxDropout)
            {
                if (seq < maxSequence)
                    wrapArounds++;
                maxSequence = seq;
                state = SequenceState.SEQUENCE_OK;
            }
            else if (delta > (65535 - maxMisorder))
            {
                state = SequenceState.SEQUENCE_MISORDERED;
                // A late packet from before the last wrap is extended with one fewer wraparound;
                // for example, 65530 after maxSequence 3 with one wrap gives a delta of 65527 and
                // returns 65530.
                if (seq > maxSequence && wrapArounds > 0)
                {
                    lastSequence = seq + 65536 * (wrapArounds - 1);
                    return lastSequence;
                }
            }
            else
            {
                // A large jump first stores seq+1 in badSequence, and the state becomes
                // SEQUENCE_EQUAL only if the next packet has that number; maxSequence is not moved
                // in either case.
                if (seq != badSequence)
                    badSequence = (ushort)(seq + 1);
                else
                    state = SequenceState.SEQUENCE_EQUAL;
            }
                  
            // Jumps, and misordered packets with no earlier wrap, are extended here with the
            // current wraparound count.
            lastSequence = seq + 65536 * wrapArounds;
            return lastSequence;
        }

        public uint WrapArounds
        {
            get { return wrapArounds; }
            set { wrapArounds = value; }
        }

        public uint LastSequenceNumber
        {
            get { return lastSequence; }
        }

        public SequenceState GetState()
        {
            return state;
        }

        public void SetState(SequenceState val)
        {
            state = val;
        }
    }
}
