/*
 * RemoveAll extension for List<T>: it deletes every element the predicate accepts and returns how
 * many were removed.
 */
using System;
using System.Collections.Generic;
using EvtaFen.Protocols.Streaming.Rtp;
using EvtaFen.Protocols.Streaming.Sdp;



namespace EvtaFen.Protocols.Streaming.Rtsp.Extensions
{
    public static class Helpers {
        public static int RemoveAll<T>(this List<T> data, Predicate<T> TestPred) {
            int count = 0;
            // Walks from the end, so RemoveAt never shifts an element that has not been tested
            // yet.
            for (int i = data.Count - 1; i >= 0; i--) {
                if (TestPred(data[i]))
                {
                    data.RemoveAt(i);
                    count++;
                }
                    
            }
            return count;
        }
    } 
}
