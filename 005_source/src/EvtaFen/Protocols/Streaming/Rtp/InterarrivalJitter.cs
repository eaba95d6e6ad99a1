/*
 * Keeps a running interarrival jitter estimate from each packet's creation time and RTP timestamp,
 * moving it one sixteenth of the way toward each absolute change in transit time.
 */
namespace EvtaFen.Protocols.Streaming.Rtp
{
    /// <summary>
    ///  Enables calculation of RR interarrival jitter
    /// </summary>
    public class InterArrivalJitter
    {
        int lastTransit;// last transit time
        double jitter;// current jitter estimate
            
        public InterArrivalJitter()
        {

        }
        public double Calculate(RTPPacket packet)
        {
            
            // A lastTransit of zero is treated as meaning no earlier packet, so this call only
            // records the transit and returns 0.
            if (lastTransit == 0)
            {
            lastTransit =  (int) (packet.CreationTime.ToFileTimeUtc() - packet.Timestamp);
            jitter = 0;	
            return 0.0;
            }

            int nTransit;

            nTransit = (int) (packet.CreationTime.ToFileTimeUtc() - packet.Timestamp);
            int nDev = nTransit -  lastTransit;
                        
            lastTransit  = nTransit;

            // The absolute deviation is used, so late and early packets raise the jitter equally.
            if(nDev < 0) 
               nDev= -nDev;

            // Gain parameter 1/16 as specified in RFC 1889
            jitter  +=  1.0 / 16 * ( nDev -  jitter);
            return  jitter;

        }

        
       public double CurrentJitter
        {
            get {  return jitter; }
        }
 
    }
}
