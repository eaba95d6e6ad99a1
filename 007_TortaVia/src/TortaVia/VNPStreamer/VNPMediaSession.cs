/*
 * Receives a stream of media packets over TCP and splits it into audio and video frames for
 * subscribers. Connect opens the socket, hooks the receive and error handlers, sends a reset
 * command tagged with session pair 100, then starts receiving. Each receive appends bytes to a
 * 2,000,000-byte reassembly buffer. The handler then peels off complete packets, each a
 * VNPMediaHeader followed by a payload that starts with a video or audio header, and raises
 * OnResponseReceived once per packet. A failed header check, a bad length or an exception discards
 * the buffered bytes and raises OnDisconnected(1), so MediaSessionID must be set before data
 * arrives because CheckValid is given it for every packet.
 */
using System;
using System.Net;
using System.Net.Sockets;
using EvtaFen.Network;
using System.Threading;

namespace SELRELIA.DRAMEREL.VNPStreamer
{
    public class VNPMediaSession
    {
        /// <summary>
        /// Put into the reset command's header by Connect and returned by GetSessionPairID;
        /// VeldeVioSession uses 150 instead.
        /// </summary>
        private readonly int SESSION_PAIR_ID = 100;
        /// <summary>
        /// Reassembly buffer: the bytes from _startBufferOffset up to _bufferOffset have been
        /// received but not yet dispatched. Its size caps one packet at 2,000,000 bytes including
        /// the header. A receive that would run past the end makes BlockCopy throw, which lands in
        /// the catch block.
        /// </summary>
        private byte[] _abytBuffer = new byte[2000000];
        private byte[] _abytVideoHeader = new byte[MediaVideoHeader.GetSize()];
        private byte[] _abytAudioHeader = new byte[MediaAudioHeader.GetSize()];

        private bool _isFirstTime = true;

        /// <summary>
        /// End of valid data in _abytBuffer; the next receive is appended here.
        /// </summary>
        int _bufferOffset;
        /// <summary>
        /// Start of the first unparsed packet. It stays between 0 and _bufferOffset, and it is back
        /// at 0 after each receive's compaction or reset.
        /// </summary>
        int _startBufferOffset;

        TCPClient _tcpClient;
        int _mediaSessionID;
        /// <summary>
        /// Length of the last frame extracted, kept only so the catch block can log it.
        /// </summary>
        int _oneFrameSize;

        /// <summary>
        /// header holds the video or audio header bytes and frame holds the bytes after it. Both
        /// are new arrays for each packet, so subscribers may keep them after the call.
        /// </summary>
        public delegate void OnResponseReceivedEventHandler(MediaType mediaType, byte[] header, byte[] frame);
        public event OnResponseReceivedEventHandler OnResponseReceived;

        /// <summary>
        /// Every call in this class passes mode 1.
        /// </summary>
        public delegate void OnDisconnectedEventHandler(int mode);
        public event OnDisconnectedEventHandler OnDisconnected;

        int _majorVer;
        int _minorVer;

        /// <summary>
        /// Reads through _tcpClient, so before Connect, or after Close has set it to null, this
        /// throws NullReferenceException.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return _tcpClient.IsConnected;
            }
        }

        /// <summary>
        /// Passed to VNPMediaHeader.CheckValid for every incoming packet; it stays 0 until a caller
        /// sets it.
        /// </summary>
        public int MediaSessionID
        {
            get
            {
                return _mediaSessionID;
            }

            set { _mediaSessionID = value; }
        }


        public int GetSessionPairID()
        {
            return SESSION_PAIR_ID;
        }

        /// <summary>
        /// Order matters: the socket is built and connected, the handlers are attached, the reset
        /// command is sent, and only then does receiving start. Calling it again replaces
        /// _tcpClient without closing the old one.
        /// </summary>
        public void Connect(string ipAddress, int port, byte[] abytDeviceSessionID)
        {
            System.Diagnostics.Debug.WriteLine("VNP MediaSession : SERVER IPADDRESS = {0}", (object)ipAddress);
                
            // A colon appears in IPv6 literals, so those addresses get an IPv6 socket; anything
            // else gets IPv4.
            if(ipAddress.Contains(":"))
            {
                _tcpClient= new TCPClient(System.Net.Sockets.AddressFamily.InterNetworkV6, true, 255, 196607);
            }
            else
            {
                _tcpClient= new TCPClient(System.Net.Sockets.AddressFamily.InterNetwork, true, 255, 196607);
            }
            
            DnsEndPoint ep = new DnsEndPoint(ipAddress, port);
            _tcpClient.Connect(ep, true);

            // Attached before StartReceiveChain so both handlers are in place when receiving
            // begins.
            _tcpClient.OnReceive         += new NetworkOperationCompleteArgs(_tcpClient_OnReceive);
            _tcpClient.OnError += new OnError(_tcpClient_OnError);

            //Send RESET COMMAND
            byte[] abytPayload = new byte[10];
            // The payload is ten zero bytes; the header carries the caller's device session ID and
            // this class's pair ID.
            VNPHeader vnpHeadRes = new VNPHeader(2, CommandID.CMD_MOTION_RESET, abytPayload, abytDeviceSessionID, SESSION_PAIR_ID, 0);
            _tcpClient.Send(vnpHeadRes.ToByte());
            _tcpClient.StartReceiveChain();
        }


        /// <summary>
        /// Runs for each completed receive with the bytes just read. Partial packets survive
        /// between calls in _abytBuffer, so consecutive calls must not overlap.
        /// </summary>
        private void _tcpClient_OnReceive(object sender, EvtaFen.Network.TransportCompletionParameters CompletionParameters)
        {
            byte[] buffer = CompletionParameters.Buffer.Array;
            int bytesTransferred = CompletionParameters.Buffer.Count;

            try
            {
                // Receive 0 bytes when Client disconnected
                if(bytesTransferred == 0)
                {
                    // A zero-length receive is treated as the peer closing. Buffered bytes and
                    // offsets are left as they are.
                    System.Diagnostics.Debug.WriteLine("******************** MediaSession was disconnected. ********************");
                    if(OnDisconnected != null)
                    {
                        OnDisconnected(1);
                    }
                    return;
                }

                // Appends after any partial packet kept from the previous receive.
                Buffer.BlockCopy(buffer, 0                     , _abytBuffer, _bufferOffset   , bytesTransferred);
                
                _bufferOffset += bytesTransferred; // Add to previous length
                                
                // Worked example: 700 bytes of a 1,000-byte packet arrive, the loop breaks, and
                // _bufferOffset is 700. Then 900 more arrive, _bufferOffset becomes 1,600, the
                // packet is dispatched and _startBufferOffset moves to 1,000. The loop runs again
                // on the last 600 bytes and breaks once they no longer hold a whole packet.
                while(true)
                {
                    // 최소한의 packet의 길이보다 적게 왔을 경우 다음 Receive까지 대기해야 한다.
                    if((_bufferOffset - _startBufferOffset) < VNPMediaHeader.GetSize())
                    {
                        break;
                    }
                    
                    // 정상적인 Packet이 아니기 때문에 
                    if(VNPMediaHeader.CheckValid(_abytBuffer, _startBufferOffset, _mediaSessionID) == false)
                    {
                        // Without a valid header the next packet boundary cannot be found, so all
                        // buffered bytes are dropped and the session is reported as disconnected.
                        System.Diagnostics.Debug.WriteLine("Invalid packet");
                        
                        _bufferOffset      = 0;
                        _startBufferOffset = 0;

                        if(OnDisconnected != null)
                        {
                            OnDisconnected(1);
                        }

                        return;
                    }

                    // Counts only the bytes after the VNPMediaHeader; the whole packet is header
                    // size plus this value.
                    int payloadLength = VNPMediaHeader.GetPayloadLength(_abytBuffer, _startBufferOffset);

                    // Rejects lengths that could never fit in the buffer. With header size H, the
                    // largest accepted payload is 2,000,000 - H, so a packet that passes can
                    // always be completed after compaction.
                    if(payloadLength < 0 || payloadLength > _abytBuffer.Length - VNPMediaHeader.GetSize())
                    {
                        System.Diagnostics.Debug.WriteLine("Invalid payload length:{0}", payloadLength);

                        _bufferOffset      = 0;
                        _startBufferOffset = 0;

                        if(OnDisconnected != null)
                        {
                            OnDisconnected(1);
                        }

                        return;
                    }
                    
                    // The header is here but the payload is still arriving; the compaction after
                    // the loop keeps this partial packet.
                    if((_bufferOffset - _startBufferOffset) < VNPMediaHeader.GetSize() + payloadLength)
                    {
                        break;
                    }

                    byte[] header = null;
                    byte[] frame  = null;

                    MediaType payloadType = VNPMediaHeader.GetMediaType(_abytBuffer, _startBufferOffset);
                    // The payload must hold at least the media header for its type; otherwise the
                    // frame length computed below would be negative.
                    if((payloadType == MediaType.MEDIA_VIDEO && payloadLength < MediaVideoHeader.GetSize()) ||
                       (payloadType == MediaType.MEDIA_AUDIO && payloadLength < MediaAudioHeader.GetSize()))
                    {
                        System.Diagnostics.Debug.WriteLine("Invalid payload length:{0}", payloadLength);

                        _bufferOffset      = 0;
                        _startBufferOffset = 0;

                        if(OnDisconnected != null)
                        {
                            OnDisconnected(1);
                        }

                        return;
                    }

                    // Frame length is the payload minus the video header. For example, a
                    // 5,000-byte payload with video header size V gives a frame of 5,000 - V
                    // bytes, copied from _startBufferOffset + H + V.
                    if(VNPMediaHeader.GetMediaType(_abytBuffer, _startBufferOffset) == MediaType.MEDIA_VIDEO)
                    {
                        header = new byte[MediaVideoHeader.GetSize()];
                        Buffer.BlockCopy(_abytBuffer, _startBufferOffset + VNPMediaHeader.GetSize(), header, 0, header.Length);

                        frame = new byte[payloadLength - MediaVideoHeader.GetSize()];
                        Buffer.BlockCopy(_abytBuffer, _startBufferOffset + VNPMediaHeader.GetSize() + MediaVideoHeader.GetSize(), frame, 0, frame.Length);

                        _oneFrameSize = payloadLength - MediaVideoHeader.GetSize();
                    }
                    else if(VNPMediaHeader.GetMediaType(_abytBuffer, _startBufferOffset) == MediaType.MEDIA_AUDIO)
                    {
                        header = new byte[MediaAudioHeader.GetSize()];
                        Buffer.BlockCopy(_abytBuffer, _startBufferOffset + VNPMediaHeader.GetSize(), header, 0, header.Length);

                        frame = new byte[payloadLength - MediaAudioHeader.GetSize()];
                        Buffer.BlockCopy(_abytBuffer, _startBufferOffset + VNPMediaHeader.GetSize() + MediaAudioHeader.GetSize(), frame, 0, frame.Length);

                        _oneFrameSize = payloadLength - MediaAudioHeader.GetSize();
                    }
                    else
                    {
                        // An unknown media type drops all buffered bytes but does not raise
                        // OnDisconnected. The next receive starts parsing at offset 0.
                        System.Diagnostics.Debug.WriteLine("Invalid midia type:{0}", VNPMediaHeader.GetMediaType(_abytBuffer, _startBufferOffset));
                        
                        _bufferOffset      = 0;
                        _startBufferOffset = 0;

                        return;
                    }           

                    if(OnResponseReceived != null)
                    {
                        // Raised synchronously on the receive path, before _startBufferOffset
                        // advances, so GetMediaType still reads this packet's header. An exception
                        // from a subscriber ends in the catch block and resets the session.
                        OnResponseReceived(VNPMediaHeader.GetMediaType(_abytBuffer, _startBufferOffset), header, frame);
                    }

                    // Moves past the whole packet, header plus payload.
                    _startBufferOffset += (VNPMediaHeader.GetSize() + payloadLength);

                    // Pauses 5 ms per dispatched packet, so twenty packets in one receive hold
                    // this handler for at least 100 ms.
                    Thread.Sleep(5);
                }

                // Compaction: the unparsed tail moves to index 0, so the next receive appends
                // right after it. In the example above, 600 bytes move and _bufferOffset becomes
                // 600. Buffer.BlockCopy handles the overlapping ranges within one array.
                Buffer.BlockCopy(_abytBuffer, _startBufferOffset, _abytBuffer, 0, (_bufferOffset - _startBufferOffset));
                _bufferOffset     -= _startBufferOffset;
                _startBufferOffset = 0;
            
            }
            catch(Exception err)
            {
                // Any exception, including an overflowing append, discards all buffered bytes and
                // reports a disconnection.
                System.Diagnostics.Debug.WriteLine("Media Session OnReceive failed ==> StartOffset[{0}] BufferOffset[{1}] One FrameSize=[{2}]", 
                    _startBufferOffset, _bufferOffset, _oneFrameSize);
                System.Diagnostics.Debug.WriteLine(err.ToString());
                
                _bufferOffset      = 0;
                _startBufferOffset = 0;

                if(OnDisconnected != null)
                {
                    OnDisconnected(1);
                }
            }
        }

        /// <summary>
        /// Only logs the socket error. It neither closes the client nor raises OnDisconnected.
        /// </summary>
        private void _tcpClient_OnError(object sender, System.Net.Sockets.SocketError Error)
        {
            System.Diagnostics.Debug.WriteLine("Socket Err");
            System.Diagnostics.Debug.WriteLine(Error);
        }

        /// <summary>
        /// Closes and detaches only a connected client. A client that is no longer connected is
        /// kept with its handlers attached. The offsets are cleared either way, so any partial
        /// packet is discarded.
        /// </summary>
        public void Close()
        {
            // Close mediaSessionClient(Connector)
            if(_tcpClient != null && _tcpClient.IsConnected == true)
            {
                _tcpClient.Close();
                
                // Removing a newly built delegate works because delegate equality compares the
                // target and the method.
                _tcpClient.OnReceive -= new NetworkOperationCompleteArgs(_tcpClient_OnReceive);
                _tcpClient.OnError   -= new OnError(_tcpClient_OnError);

                _tcpClient = null;
            }

            _bufferOffset      = 0;
            _startBufferOffset = 0;
        }


        /// <summary>
        /// Same parsing as the handler above, but it takes the received array and byte count
        /// directly instead of a completion-parameters object.
        /// </summary>
        void _tcpClient_OnReceive(object sender, byte[] buffer, int bytesTransferred)
        {
            try
            {
                // Receive 0 bytes when Client disconnected
                if(bytesTransferred == 0)
                {
                    System.Diagnostics.Debug.WriteLine("******************** MediaSession was disconnected. ********************");
                    if(OnDisconnected != null)
                    {
                        OnDisconnected(1);
                    }
                    return;
                }

                Buffer.BlockCopy(buffer,0                     , _abytBuffer, _bufferOffset   , bytesTransferred);
                
                _bufferOffset += bytesTransferred; // Add to previous length
                                
                while(true)
                {
                    // 최소한의 packet의 길이보다 적게 왔을 경우 다음 Receive까지 대기해야 한다.
                    if((_bufferOffset - _startBufferOffset) < VNPMediaHeader.GetSize())
                    {
                        break;
                    }
                    
                    // 정상적인 Packet이 아니기 때문에 
                    if(VNPMediaHeader.CheckValid(_abytBuffer, _startBufferOffset, _mediaSessionID) == false)
                    {
                        System.Diagnostics.Debug.WriteLine("Invalid packet");
                        
                        _bufferOffset      = 0;
                        _startBufferOffset = 0;

                        if(OnDisconnected != null)
                        {
                            OnDisconnected(1);
                        }

                        return;
                    }

                    int payloadLength = VNPMediaHeader.GetPayloadLength(_abytBuffer, _startBufferOffset);

                    // Same bound as above: no payload larger than the buffer minus one
                    // VNPMediaHeader is accepted.
                    if(payloadLength < 0 || payloadLength > _abytBuffer.Length - VNPMediaHeader.GetSize())
                    {
                        System.Diagnostics.Debug.WriteLine("Invalid payload length:{0}", payloadLength);

                        _bufferOffset      = 0;
                        _startBufferOffset = 0;

                        if(OnDisconnected != null)
                        {
                            OnDisconnected(1);
                        }

                        return;
                    }
                    
                    if((_bufferOffset - _startBufferOffset) < VNPMediaHeader.GetSize() + payloadLength)
                    {
                        break;
                    }

                    byte[] header = null;
                    byte[] frame  = null;

                    MediaType payloadType = VNPMediaHeader.GetMediaType(_abytBuffer, _startBufferOffset);
                    if((payloadType == MediaType.MEDIA_VIDEO && payloadLength < MediaVideoHeader.GetSize()) ||
                       (payloadType == MediaType.MEDIA_AUDIO && payloadLength < MediaAudioHeader.GetSize()))
                    {
                        System.Diagnostics.Debug.WriteLine("Invalid payload length:{0}", payloadLength);

                        _bufferOffset      = 0;
                        _startBufferOffset = 0;

                        if(OnDisconnected != null)
                        {
                            OnDisconnected(1);
                        }

                        return;
                    }

                    if(VNPMediaHeader.GetMediaType(_abytBuffer, _startBufferOffset) == MediaType.MEDIA_VIDEO)
                    {
                        header = new byte[MediaVideoHeader.GetSize()];
                        Buffer.BlockCopy(_abytBuffer, _startBufferOffset + VNPMediaHeader.GetSize(), header, 0, header.Length);

                        frame = new byte[payloadLength - MediaVideoHeader.GetSize()];
                        Buffer.BlockCopy(_abytBuffer, _startBufferOffset + VNPMediaHeader.GetSize() + MediaVideoHeader.GetSize(), frame, 0, frame.Length);

                        _oneFrameSize = payloadLength - MediaVideoHeader.GetSize();
                    }
                    else if(VNPMediaHeader.GetMediaType(_abytBuffer, _startBufferOffset) == MediaType.MEDIA_AUDIO)
                    {
                        header = new byte[MediaAudioHeader.GetSize()];
                        Buffer.BlockCopy(_abytBuffer, _startBufferOffset + VNPMediaHeader.GetSize(), header, 0, header.Length);

                        frame = new byte[payloadLength - MediaAudioHeader.GetSize()];
                        Buffer.BlockCopy(_abytBuffer, _startBufferOffset + VNPMediaHeader.GetSize() + MediaAudioHeader.GetSize(), frame, 0, frame.Length);

                        _oneFrameSize = payloadLength - MediaAudioHeader.GetSize();
                    }
                    else
                    {
                        // As above, an unknown type clears the buffer without raising
                        // OnDisconnected.
                        System.Diagnostics.Debug.WriteLine("Invalid midia type:{0}", VNPMediaHeader.GetMediaType(_abytBuffer, _startBufferOffset));
                        
                        _bufferOffset      = 0;
                        _startBufferOffset = 0;

                        return;
                    }           

                    if(OnResponseReceived != null)
                    {
                        OnResponseReceived(VNPMediaHeader.GetMediaType(_abytBuffer, _startBufferOffset), header, frame);
                    }

                    _startBufferOffset += (VNPMediaHeader.GetSize() + payloadLength);

                    Thread.Sleep(5);
                }

                // Moves the incomplete tail to the front and rebases both offsets.
                Buffer.BlockCopy(_abytBuffer, _startBufferOffset, _abytBuffer, 0, (_bufferOffset - _startBufferOffset));
                _bufferOffset     -= _startBufferOffset;
                _startBufferOffset = 0;
            
            }
            catch(Exception err)
            {
                System.Diagnostics.Debug.WriteLine("Media Session OnReceive failed ==> StartOffset[{0}] BufferOffset[{1}] One FrameSize=[{2}]", 
                    _startBufferOffset, _bufferOffset, _oneFrameSize);
                System.Diagnostics.Debug.WriteLine(err.ToString());
                
                _bufferOffset      = 0;
                _startBufferOffset = 0;

                if(OnDisconnected != null)
                {
                    OnDisconnected(1);
                }
            }
        }
    }
}
