/*
 * Groups incoming RTP packets into frames by timestamp under a lock: the first packet of a
 * timestamp creates a new frame with the configured expiry, and later ones are appended to that
 * frame.
 */
using System;
using System.Collections.Generic;

namespace EvtaFen.Protocols.Streaming.Rtp
{
    public class JitterBuffer<T> where T : RTPFrame
    {
        /// <summary>
        /// Keyed by RTP timestamp and locked on each access, so concurrent calls share one frame
        /// per timestamp.
        /// </summary>
        Dictionary<UInt32, T> frames = new Dictionary<UInt32, T>();
        public TimeSpan FrameExpiry = TimeSpan.FromMilliseconds(300);
        public bool SkipLateOrIncompleteFrames;
        public JitterBuffer()
        {
        }

        public virtual T AddPacket(RTPPacket p)
        {

            lock(frames)
            {
                if (frames.ContainsKey(p.Timestamp) == false)
                {
                    T frame = Activator.CreateInstance<T>();
                    // The expiry is passed as whole milliseconds; the default 300 ms gives 300.
                    frame.SetExpiry((int)FrameExpiry.TotalMilliseconds, 0); 
                    frame.AddPacket(p);
                    frames[p.Timestamp] = frame;
                    return frame;
                }

                    // Packets that share a timestamp join the stored frame, which is returned.
                    T f = frames[p.Timestamp];
                    f.AddPacket(p);
                    return f;
                
            }
        }

    }
}
