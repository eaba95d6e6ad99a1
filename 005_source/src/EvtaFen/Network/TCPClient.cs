/*
 * Wraps a TCP stream socket in an event-driven client built on SocketAsyncEventArgs: Connect
 * starts an asynchronous connect, StartReceiveChain posts one receive, and Send posts one send per
 * call. Each operation tags its args with a TcpTransportCompletionParameters whose Method tells
 * the shared SocketCompletionHandler which branch to run, and that handler raises the matching
 * event. Each non-empty receive starts the next one, so a single StartReceiveChain call after
 * connecting keeps data flowing until a zero-byte read closes the socket or a failed receive stops
 * the chain. The socket object doubles as the lock for connect, send, receive posting and close,
 * and a ManualResetEvent lets a synchronous Connect wait for the connect completion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using System.Threading;

namespace EvtaFen.Network
{
    public class TCPClient
    {
        /// <summary>
        /// Upper bound a synchronous Connect waits for a pending connect; once it elapses Connect
        /// just returns the socket's current Connected value.
        /// </summary>
        public TimeSpan ConnectTimeout = TimeSpan.FromSeconds(10);

         /// <summary>
         /// Identity compared by Equals; each instance draws its own value at construction.
         /// </summary>
         private Guid guid = Guid.NewGuid();
        
        /// <summary>
        /// Backing fields for the events below, updated by the compare-and-swap add and remove
        /// accessors.
        /// </summary>
        NetworkOperationCompleteArgs m_OnConnected;
        NetworkOperationCompleteArgs m_OnReceive;
        NetworkOperationCompleteArgs m_OnSend;
        OnError m_OnError;
        NetworkOperationCompleteArgs m_OnDisconnect;

        Socket m_Socket;
        /// <summary>
        /// Size in bytes of the new buffer allocated for every receive.
        /// </summary>
        int m_ReceiveSize;
        /// <summary>
        /// Set by the completion handler; the zero-byte receive branch checks it so the disconnect
        /// notifications are raised only when the state is not already Disconnected.
        /// </summary>
        State m_State;
        /// <summary>
        /// Set by the handler when a connect completes, whether it succeeds or fails, or when an
        /// IsConnectedCheck completes; a synchronous Connect waits on it.
        /// </summary>
        ManualResetEvent m_ManualResetEvent;
        /// <summary>
        /// Endpoint from the latest Connect, copied onto receive and send args and into the send
        /// parameters.
        /// </summary>
        EndPoint m_LastEndPoint;

        /// <summary>
        /// Defaults: IPv4, Nagle disabled, TTL 255, and 65535-byte (UInt16.MaxValue) send and
        /// receive buffers.
        /// </summary>
        public TCPClient()
        {
            Init(AddressFamily.InterNetwork, true, 255, UInt16.MaxValue);
        }

        public TCPClient(AddressFamily Family)
        {
            Init(Family, true, 255, UInt16.MaxValue);
        }

        public TCPClient(AddressFamily Family, bool NoDelay, short Ttl, int ReceiveBufferSize)
        {
            Init(Family, NoDelay, Ttl, ReceiveBufferSize);
        }

        /// <summary>
        /// Adopts an existing socket and the caller's state, taking the receive size from the
        /// socket's own buffer; Init is not run, so the socket's options are left as they are.
        /// </summary>
        public TCPClient(Socket socket, State socketState)
        {
            m_Socket = socket;
            m_State = socketState;
            m_ReceiveSize = socket.ReceiveBufferSize;

        }

        /// <summary>
        /// Creates the stream socket and applies options; ReceiveBufferSize sizes the socket's send
        /// buffer, its receive buffer and each receive buffer StartReceiveChain allocates. It
        /// throws when a socket already exists, so a client cannot be initialized twice.
        /// </summary>
        protected void Init(AddressFamily Family, bool NoDelay, short Ttl, int ReceiveBufferSize)
        {
            if(m_Socket != null)
                throw new Exception("Socket has already been initialized");

            m_Socket = new Socket(Family, SocketType.Stream, ProtocolType.Tcp);
            m_ReceiveSize = ReceiveBufferSize;
            m_Socket.NoDelay = NoDelay;
            m_Socket.Ttl = Ttl;
            m_Socket.SendBufferSize = ReceiveBufferSize;
            m_Socket.ReceiveBufferSize = ReceiveBufferSize;
            m_State = State.None;
            m_ManualResetEvent = new ManualResetEvent(false);
        }

        /// <summary>
        /// Takes the socket lock so closing cannot interleave with posting a send or receive; the
        /// handler also calls this when a receive returns zero bytes.
        /// </summary>
        public void Close()
        {
            lock (m_Socket)
            {
                m_Socket.Close();
            }
        }

        /// <summary>
        /// The host name goes into a DnsEndPoint, which the socket resolves during ConnectAsync.
        /// The wait event is reset first so a signal left from an earlier connect does not release
        /// a synchronous wait early.
        /// </summary>
        public bool Connect(string address, int port, bool synchronous)
        {
            m_ManualResetEvent.Reset();

            EndPoint endpoint = null;
            endpoint = new DnsEndPoint(address, port);
            

            var res =  Connect(endpoint, synchronous);

            return res;
        }

        /// <summary>
        /// Returns whether the socket is connected at the moment this method returns; with
        /// synchronous false and the connect still pending, the outcome arrives later through
        /// OnConnected or OnError.
        /// </summary>
        public bool Connect(EndPoint remoteEP, bool synchronous)
        {
            bool pending = false;
            m_LastEndPoint = remoteEP;

            // A new args object per connect, whose token marks it as Connect so the shared handler
            // takes the connect branch.
            var connectArgs = new SocketAsyncEventArgs();
            connectArgs.RemoteEndPoint = remoteEP;
            connectArgs.Completed += SocketCompletionHandler;
            TcpTransportCompletionParameters socetCompletionParameters = new TcpTransportCompletionParameters();
            socetCompletionParameters.Method = Mode.Connect;
            connectArgs.UserToken = socetCompletionParameters;
            lock (m_Socket)
            {
                pending = m_Socket.ConnectAsync(connectArgs);
            }

            // ConnectAsync returning false means it finished inline and Completed will not fire,
            // so the handler is called directly on this thread.
            if (!pending)
            {
                SocketCompletionHandler(this, connectArgs);
            }
            else if (synchronous)
            {
                // Wait for connection, just return if it's not connected by the timeout
                m_ManualResetEvent.WaitOne(ConnectTimeout);
            }
            return m_Socket.Connected;
            
        }

        /// <summary>
        /// Posts one receive into a newly allocated buffer of m_ReceiveSize bytes; the handler
        /// calls this again after each non-empty receive, so one receive at a time is outstanding.
        /// It returns without posting when the socket is not connected, and any exception from
        /// posting is swallowed, which leaves no receive outstanding.
        /// </summary>
        public void StartReceiveChain()
        {

         
                    lock (m_Socket)
                    {
                        try
                        {
                            if (!m_Socket.Connected)
                                return;

                            TcpTransportCompletionParameters parameters = new TcpTransportCompletionParameters();
                            parameters.Buffer = new ArraySegment<byte>(new Byte[m_ReceiveSize]);
                            parameters.Method = Mode.Receive;
                            SocketAsyncEventArgs args = new SocketAsyncEventArgs();
                            args.UserToken = parameters;
                            args.SetBuffer(parameters.Buffer.Array, parameters.Buffer.Offset, parameters.Buffer.Count);
                            args.RemoteEndPoint = m_LastEndPoint;
                            args.Completed += SocketCompletionHandler;
                            bool asyncPending = m_Socket.ReceiveAsync(args);
                            if (!asyncPending)
                            {
                                // An inline completion is queued to the thread pool instead of
                                // handled here, so a run of immediate receives does not deepen the
                                // stack by recursing through the handler and back into this
                                // method.
                                ThreadPool.QueueUserWorkItem(_ => SocketCompletionHandler(this, args));
                            }
                        }
                        catch (Exception)
                        {
                            //Continue
                        }
                        
                    }
                
         
            
        }

        /// <summary>
        /// Sends the whole array as one segment.
        /// </summary>
        public AsyncResult Send(byte[] buffer)
        {
            return Send(new ArraySegment<byte>(buffer));
        }

        /// <summary>
        /// Returns Error without sending when the socket is not connected, IoPending when SendAsync
        /// completes later, and IoReturned when it finished inline and OnSend has already been
        /// raised on this thread. The caller's array is handed to the args as is, so its contents
        /// should stay unchanged until the send completes. Exceptions from SendAsync reach the
        /// caller.
        /// </summary>
        public AsyncResult Send(ArraySegment<byte> buffer)
        {
            try
            {
                lock (m_Socket)
                {
                    if (!IsConnected)
                        return AsyncResult.Error;

                    TcpTransportCompletionParameters parameters = new TcpTransportCompletionParameters();
                    parameters.Buffer = buffer;
                    parameters.Method = Mode.Send;
                    parameters.RemoteEndpoint = m_LastEndPoint;
                    SocketAsyncEventArgs args = new SocketAsyncEventArgs();
                    args.SetBuffer(parameters.Buffer.Array, parameters.Buffer.Offset, parameters.Buffer.Count);
                    args.UserToken = parameters;
                    args.RemoteEndPoint = m_LastEndPoint;
                    args.Completed += SocketCompletionHandler;
                    var asyncPending = m_Socket.SendAsync(args);
                    if (asyncPending)
                    {
                        return AsyncResult.IoPending;
                    }
                    else
                    {
                        SocketCompletionHandler(this, args);
                        return AsyncResult.IoReturned;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

        }

        public bool IsConnected
        {
            get {
                if (m_Socket.Connected)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Runs either from the socket's Completed event or directly after an inline completion. It
        /// stamps ArrivalTime, then dispatches on the Method stored in the token.
        /// </summary>
        private void SocketCompletionHandler(object sender, SocketAsyncEventArgs completeArgs)
        {
            TcpTransportCompletionParameters parameters = (TcpTransportCompletionParameters)completeArgs.UserToken;
            parameters.ArrivalTime = DateTime.Now;
            if (completeArgs.SocketError == SocketError.Success)
            {
                switch (parameters.Method)
                {
                    case Mode.Connect:
                        m_State = State.Connected;
                        // OnConnected fires only if the socket also reports Connected, but the
                        // wait event is set regardless so a synchronous Connect returns at once.
                        if (m_OnConnected != null && m_Socket.Connected)
                        {
                            m_OnConnected(this, parameters);
                        }
                        m_ManualResetEvent.Set();

                        break;
                    case Mode.Receive:

                        // A successful zero-byte receive means the peer closed the stream: the
                        // socket is closed, OnReceive gets an empty segment, OnDisconnect fires
                        // with null parameters, and no further receive is posted.
                        if (completeArgs.BytesTransferred == 0)
                        {
                            if (m_State != State.Disconnected)
                            {
                                Close();
                                m_State = State.Disconnected;
                                parameters.Buffer = new ArraySegment<byte>(completeArgs.Buffer, 0, 0);
                                if (m_OnReceive != null) m_OnReceive(this, parameters);
                                if (m_OnDisconnect != null)
                                {
                                    m_OnDisconnect(this, null);
                                }
                            }
                            break;
                        }
                        // Trims the segment to the bytes actually read; for example, 512 bytes
                        // arriving in a 65535-byte buffer give a 512-byte segment over the same
                        // array.
                        parameters.Buffer = new ArraySegment<byte>(completeArgs.Buffer, 0, completeArgs.BytesTransferred);


                        if(m_OnReceive != null) m_OnReceive(this, parameters);
                        // The args is disposed only after OnReceive returns; each receive gets its
                        // own array, so a segment passed to OnReceive is not overwritten by the
                        // next receive.
                        completeArgs.Dispose();
                        StartReceiveChain();
                        break;
                    case Mode.Send:
                        if (m_OnSend != null) m_OnSend(this, parameters);
                        completeArgs.Dispose();
                        break;
                    case Mode.IsConnectedCheck:
                        completeArgs.Dispose();
                        m_ManualResetEvent.Set();
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // Any failed operation sets the state to Error and reports the SocketError. A
                // failed receive posts no further receive, and only a failed connect releases the
                // wait, so a synchronous Connect returns false without waiting out the timeout.
                m_State = State.Error;
                if (m_OnError != null)
                {
                    m_OnError(this, completeArgs.SocketError);
                }

                if (parameters.Method == Mode.Connect)
                {
                    m_ManualResetEvent.Set();
                }
                
            }  
        }

        #region Events
        /// <summary>
        /// Each accessor reads the current delegate, builds the combined or reduced one, and
        /// retries if CompareExchange finds the field changed meanwhile, so concurrent subscribers
        /// are not lost and no lock is taken.
        /// </summary>
        public event NetworkOperationCompleteArgs OnConnected
        {
            add
            {
                NetworkOperationCompleteArgs currentHandler;
                NetworkOperationCompleteArgs newHandler;
                do
                {
                    currentHandler = m_OnConnected;
                    newHandler = (NetworkOperationCompleteArgs)Delegate.Combine(currentHandler, value);
                }
                while (currentHandler != Interlocked.CompareExchange<NetworkOperationCompleteArgs>(ref m_OnConnected, newHandler, currentHandler));
            }
            remove
            {

                NetworkOperationCompleteArgs currentHandler;
                NetworkOperationCompleteArgs newHandler;
                do
                {
                    currentHandler = m_OnConnected;
                    newHandler = (NetworkOperationCompleteArgs)Delegate.Remove(currentHandler, value);
                }
                while (currentHandler != Interlocked.CompareExchange<NetworkOperationCompleteArgs>(ref m_OnConnected, newHandler, currentHandler));
            }
        }

        /// <summary>
        /// Raised for each received chunk, and once with an empty segment when the peer closes the
        /// stream.
        /// </summary>
        public event NetworkOperationCompleteArgs OnReceive
        {
            add
            {
                NetworkOperationCompleteArgs currentHandler;
                NetworkOperationCompleteArgs newHandler;
                do
                {
                    currentHandler = m_OnReceive;
                    newHandler = (NetworkOperationCompleteArgs)Delegate.Combine(currentHandler, value);
                }
                while (currentHandler != Interlocked.CompareExchange<NetworkOperationCompleteArgs>(ref m_OnReceive, newHandler, currentHandler));
            }
            remove
            {

                NetworkOperationCompleteArgs currentHandler;
                NetworkOperationCompleteArgs newHandler;
                do
                {
                    currentHandler = m_OnReceive;
                    newHandler = (NetworkOperationCompleteArgs)Delegate.Remove(currentHandler, value);
                }
                while (currentHandler != Interlocked.CompareExchange<NetworkOperationCompleteArgs>(ref m_OnReceive, newHandler, currentHandler));
            }
        }

        /// <summary>
        /// Raised after each successful send, with the parameters Send built.
        /// </summary>
        public event NetworkOperationCompleteArgs OnSend
        {
            add
            {
                NetworkOperationCompleteArgs currentHandler;
                NetworkOperationCompleteArgs newHandler;
                do
                {
                    currentHandler = m_OnSend;
                    newHandler = (NetworkOperationCompleteArgs)Delegate.Combine(currentHandler, value);
                }
                while (currentHandler != Interlocked.CompareExchange<NetworkOperationCompleteArgs>(ref m_OnSend, newHandler, currentHandler));
            }
            remove
            {

                NetworkOperationCompleteArgs currentHandler;
                NetworkOperationCompleteArgs newHandler;
                do
                {
                    currentHandler = m_OnSend;
                    newHandler = (NetworkOperationCompleteArgs)Delegate.Remove(currentHandler, value);
                }
                while (currentHandler != Interlocked.CompareExchange<NetworkOperationCompleteArgs>(ref m_OnSend, newHandler, currentHandler));
            }
        }

        /// <summary>
        /// Raised with the SocketError of any failed connect, receive or send.
        /// </summary>
        public event OnError OnError
        {
            add
            {
                OnError currentHandler;
                OnError newHandler;
                do
                {
                    currentHandler = m_OnError;
                    newHandler = (OnError)Delegate.Combine(currentHandler, value);
                }
                while (currentHandler != Interlocked.CompareExchange<OnError>(ref m_OnError, newHandler, currentHandler));
            }
            remove
            {

                OnError currentHandler;
                OnError newHandler;
                do
                {
                    currentHandler = m_OnError;
                    newHandler = (OnError)Delegate.Remove(currentHandler, value);
                }
                while (currentHandler != Interlocked.CompareExchange<OnError>(ref m_OnError, newHandler, currentHandler));
            }
        }

        /// <summary>
        /// Raised with null parameters after a zero-byte receive closes the socket.
        /// </summary>
        public event NetworkOperationCompleteArgs OnDisconnect
        {
            add
            {
                NetworkOperationCompleteArgs currentHandler;
                NetworkOperationCompleteArgs newHandler;
                do
                {
                    currentHandler = m_OnDisconnect;
                    newHandler = (NetworkOperationCompleteArgs)Delegate.Combine(currentHandler, value);
                }
                while (currentHandler != Interlocked.CompareExchange<NetworkOperationCompleteArgs>(ref m_OnDisconnect, newHandler, currentHandler));
            }
            remove
            {

                NetworkOperationCompleteArgs currentHandler;
                NetworkOperationCompleteArgs newHandler;
                do
                {
                    currentHandler = m_OnDisconnect;
                    newHandler = (NetworkOperationCompleteArgs)Delegate.Remove(currentHandler, value);
                }
                while (currentHandler != Interlocked.CompareExchange<NetworkOperationCompleteArgs>(ref m_OnDisconnect, newHandler, currentHandler));
            }
        }
        #endregion

        #region Equality

        /// <summary>
        /// Compares the per-instance Guid. This overload does not override object.Equals, so it is
        /// used only when the argument's static type is TCPClient.
        /// </summary>
        public bool Equals(TCPClient obj)
        {
            if (obj == null)
                return false;
            return guid == obj.guid;
        }

        #endregion
    }
}
