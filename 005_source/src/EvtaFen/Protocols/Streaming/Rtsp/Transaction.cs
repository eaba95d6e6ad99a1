using System;
using System.Collections.Generic;
using System.Threading;

namespace EvtaFen.Protocols.Streaming.Rtsp
{
    /// <summary>
    /// A request sent by RTSPManager and the response paired with it by CSeq. It is aborted when the connection goes
    /// before the response comes.
    /// </summary>
    public class Transaction
    {
        /// <summary>
        /// A manual-reset event: once set, every later wait returns at once.
        /// </summary>
        readonly ManualResetEvent complete = new ManualResetEvent(false);

        public RTSPRequest Request;
        public RTSPResponse Response;
        public RtspTrackInfo AssociatedTrack;
        public bool IsAborted;

        internal bool Authorized;

        public Transaction(RTSPRequest request, RtspTrackInfo track)
        {
            Request = request;
            AssociatedTrack = track;
        }

        /// <summary>
        /// True when the response came within the time-out.
        /// </summary>
        public bool WaitComplete(TimeSpan timeout)
        {
            // A deadline already passed in WaitMultiple gives a negative span. Zero makes it a
            // plain check, where WaitOne would throw.
            if (timeout < TimeSpan.Zero)
                timeout = TimeSpan.Zero;
            // Abort sets the event too, so IsAborted tells the two apart.
            return complete.WaitOne(timeout) && !IsAborted;
        }

        public bool IsResponseOk
        {
            get { return Response != null && Response.IsOK; }
        }

        internal void Complete(RTSPResponse response)
        {
            Response = response;
            complete.Set();
        }

        internal void Abort()
        {
            IsAborted = true;
            complete.Set();
        }

        /// <summary>
        /// True when every transaction got its response within the one time-out.
        /// </summary>
        public static bool WaitMultiple(List<Transaction> transactions, TimeSpan timeout)
        {
            // One deadline is shared by all the transactions. For example, with 5 s in all, if the
            // first takes 3 s the next has 2 s left.
            DateTime end = DateTime.Now + timeout;
            foreach (Transaction t in transactions)
            {
                if (!t.WaitComplete(end - DateTime.Now))
                    return false;
            }
            return true;
        }
    }
}
