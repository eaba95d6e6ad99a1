/*
 * Wraps an any-source multicast client for one group address and local port. Join starts an
 * asynchronous group join, and Send and StartReceiveChain return false until that join has
 * succeeded. Each send or receive passes a MulticastTransportCompletionParameters object as its
 * state, and its Method field tells Handle which End call to make. Handle runs either from the
 * callback or directly when the operation completed synchronously, never both. Join and send
 * completions are raised through the dispatcher, while each received datagram is raised without it
 * and is followed by the next receive, forming a chain that Close ends.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using System.Windows;

namespace EvtaFen.Network
{
    public class UdpMulticastAnySource : IDisposable
    {
        /// <summary>
        /// These are applied to the client only inside the join callback, so changing them after
        /// the join has no effect on the socket; ReceiveBufferSize is also read by every
        /// StartReceiveChain call to size its array, which is 81920 bytes by default.
        /// </summary>
        public int ReceiveBufferSize = (1024 * 80);
        public int SendBufferSize = (1024 * 80);

        public event GroupMemberShipEventArgs OnJoin;
        public event GroupMemberShipErrorArgs OnMembershipError;
        public event MulticastOperationCompleteArgs OnSend;
        public event MulticastOperationCompleteArgs OnReceive;
        /// <summary>
        /// This is copied to client.MulticastLoopback in the join callback, so it must be set
        /// before the join completes.
        /// </summary>
        public bool LoopMessagesToLocal;
        UdpAnySourceMulticastClient client;
        IPAddress groupAddress;
        int localPort;
        bool isClosed;
        bool isJoined;

        public UdpMulticastAnySource( IPAddress GroupAddress, int LocalPort)
        {
            groupAddress = GroupAddress;
            localPort = LocalPort;
            client = new UdpAnySourceMulticastClient(GroupAddress, LocalPort);
        }

        public bool Join()
        {
            // isJoined and the socket options are set only in this callback, so a Send or
            // StartReceiveChain call made before the join finishes returns false.
            IAsyncResult ar = client.BeginJoinGroup((result) =>
            {
                try
                {
                    client.EndJoinGroup(result);
                    isJoined = true;
                    client.MulticastLoopback = LoopMessagesToLocal;
                    client.ReceiveBufferSize = ReceiveBufferSize;
                    client.SendBufferSize = SendBufferSize;

                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        if (OnJoin != null)
                            OnJoin(this);

                    });
                }
                catch (Exception ex)
                {
                    // Failures from EndJoinGroup or the option setters are raised on the callback
                    // thread, not through the dispatcher; if EndJoinGroup threw, isJoined stays
                    // false.
                    if (OnMembershipError != null)
                        OnMembershipError(this, ex.Message);
                }
            }, null);




            // True means only that the join was started; the outcome arrives through OnJoin or
            // OnMembershipError.
            return true;
        }

        public bool Send(byte[] Buffer)
        {
            // Wraps the whole array, so an empty array is refused by the Count check of the
            // overload below.
            return Send (new ArraySegment<byte>(Buffer, 0, Buffer.Length));
        }

        public bool Send(ArraySegment<byte> Buffer)
        {
            // An empty segment returns false without starting a send.
            if (Buffer.Count == 0)
                return false;
            if (isJoined == false)
                return false;
            try
            {
                MulticastTransportCompletionParameters params1 = new MulticastTransportCompletionParameters();
                params1.Buffer = Buffer;
                params1.Method = MulticastTransportMethod.SendAll;
                // The callback ignores synchronous completions and the check below handles them,
                // so Handle runs once per send, on whichever thread finished it.
                IAsyncResult ar = client.BeginSendToGroup(Buffer.Array, Buffer.Offset, Buffer.Count, new AsyncCallback(r => { if (!r.CompletedSynchronously) Handle(r); }), params1);
                if (ar.CompletedSynchronously)
                    Handle(ar);
            }
            catch (Exception ex)
            {
                // Exceptions from starting the send, or from Handle when it ran synchronously,
                // become false; a later asynchronous failure is not reported here.
                return false;
            }

            return true;
        }

        public bool Send(IPEndPoint remoteEndPoint, ArraySegment<byte> Buffer)
        {
            if (isJoined == false)
                return false;
            try
            {
                MulticastTransportCompletionParameters params1 = new MulticastTransportCompletionParameters();
                params1.Buffer = Buffer;
                params1.Method = MulticastTransportMethod.SendTo;
                params1.RemoteEndPoint = remoteEndPoint;
                // Sends to one endpoint instead of the group; the endpoint is kept in the state so
                // that OnSend can report it.
                IAsyncResult ar = client.BeginSendTo(Buffer.Array, Buffer.Offset, Buffer.Count, remoteEndPoint, new AsyncCallback(r => { if (!r.CompletedSynchronously) Handle(r); }), params1);
                if (ar.CompletedSynchronously)
                    Handle(ar);
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }

        public bool StartReceiveChain()
        {
            if (isJoined == false)
                return false;
            try
            {
                
                MulticastTransportCompletionParameters params1 = new MulticastTransportCompletionParameters();
                params1.Method = MulticastTransportMethod.Receive;
                // Every receive gets a new array, so the segment handed to OnReceive is not
                // overwritten by the next receive.
                params1.Buffer = new ArraySegment<byte>(new byte[ReceiveBufferSize]);
                IAsyncResult ar = client.BeginReceiveFromGroup(params1.Buffer.Array, params1.Buffer.Offset, params1.Buffer.Count, new AsyncCallback(r => { if (!r.CompletedSynchronously) Handle(r); }), params1);
                if (ar.CompletedSynchronously)
                    Handle(ar);
            }
             catch (Exception ex)
            {
                return false;
            }
            return true;
        }

        private void Handle(IAsyncResult result)
        {
            // Every Begin call in this class passes its parameters object as the state, so Method
            // selects the matching End call.
            MulticastTransportCompletionParameters tp = (MulticastTransportCompletionParameters)result.AsyncState;

            // Sends are stamped at completion as well, not only received data.
            tp.ArrivalTime = DateTime.Now;

            switch (tp.Method)
            { 
                case MulticastTransportMethod.SendTo :
                {
                    client.EndSendTo(result);

                    // The handler is checked again inside the dispatched lambda because it may be
                    // removed before the dispatcher runs it.
                    if (OnSend != null)
                        Deployment.Current.Dispatcher.BeginInvoke(() => { if (OnSend != null) OnSend(this, tp); });
                    break;
                }
                case MulticastTransportMethod.SendAll:
                {
                    client.EndSendToGroup(result);
                    if (OnSend != null)
                        Deployment.Current.Dispatcher.BeginInvoke(() => { if (OnSend != null) OnSend(this, tp); });
                    break;
                }
                case MulticastTransportMethod.Receive:
                {
                    int tmp;
                    IPEndPoint remote;
                    try
                    {
                        // If the pending receive fails after Close, isClosed turns the failure
                        // into a quiet end of the chain; any other error is rethrown.
                        tmp = client.EndReceiveFromGroup(result, out remote);
                    }
                    catch (Exception)
                    {
                        if (isClosed)
                            break;
                        throw;
                    }
                        
                    tp.RemoteEndPoint = remote;
                    // Trims the view to the tmp bytes actually received; for example, a 1400-byte
                    // datagram in an 81920-byte array gives a 1400-byte segment starting at 0.
                    ArraySegment<byte> t = new ArraySegment<byte>(tp.Buffer.Array, 0, tmp);
                    tp.Buffer = t;
                    if (OnReceive != null)
                    {
                        // Raised directly rather than through the dispatcher, so the handler runs
                        // on the completing thread and must return before the next receive starts.
                        OnReceive(this, tp);
                    }
                    // Starts the next receive; when receives complete synchronously, this recurses
                    // through Handle.
                    StartReceiveChain();
                    break;
                }
            }
            
        }

        public void Close()
        {
            if (isClosed == false)
            {

                // isClosed is set before disposing so that Handle recognises a receive failure
                // caused by the disposal.
                isClosed = true;
                isJoined = false;
                client.Dispose();
            }
        }

        public void Dispose()
        {
            Close();
        }
    }

}
