/*
 * Groups Transaction objects so they can be awaited together and checked as one. The + operator
 * appends to the same instance and returns it, so "batch += tr" grows the batch in place.
 */
using System;
using System.Collections.Generic;

namespace EvtaFen.Protocols.Streaming.Rtsp
{
    public class BulkTransactions
    {
        public List<Transaction> Transactions=new List<Transaction>();

        public BulkTransactions()
        {
        }

        public static BulkTransactions operator +(BulkTransactions a, Transaction b)
        {

            a.Transactions.Add(b);
            return a;
        }

        public bool WaitAll(TimeSpan timeout)
        {
            return Transaction.WaitMultiple(Transactions, timeout);
        }

        public bool AreResponsesOk
        {
            get {
                foreach (Transaction tr in Transactions)
                {
                    // An empty batch counts as all OK.
                    if (!tr.IsResponseOk)
                        return false;
                }

                return true;
            }
        }
    }
}
