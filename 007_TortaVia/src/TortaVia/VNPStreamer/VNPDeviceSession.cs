/*
 * Keeps one TCP session to a device and frames every message as a 40-byte VNPHeader followed by an
 * optional fixed-size body. Connect builds the client. Each Send method writes the header and then
 * the body as two separate sends. Received chunks are appended to one reassembly buffer, cut into
 * complete header-plus-payload messages and handed to OnResponseReceived. The receive handlers and
 * Close share _abytBuffer and its two offsets: between callbacks, unparsed bytes always run from
 * index 0 up to _bufferOffset. Connect must come before any Send method because they all use
 * _tcpClient, and the receive chain is started only inside SendLogInRequest.
 */
using System;
using System.Net;

using System.Diagnostics;

using System.Net.Sockets;
using EvtaFen.Network;


namespace SELRELIA.DRAMEREL.VNPStreamer
{
    public class VNPDeviceSession
    { 
        // --------------------------------------
        // TCP
        // --------------------------------------
        TCPClient _tcpClient;

        /// <summary>
        /// Reassembly buffer of 512000 bytes. New chunks are appended at _bufferOffset, so the
        /// leftover partial message plus the new chunk must fit in this size.
        /// </summary>
        byte[] _abytBuffer = new byte[(256 * 1000) * 2];

        /// <summary>
        /// End of the bytes received so far; the next chunk is copied here.
        /// </summary>
        Int32 _bufferOffset = 0;
        /// <summary>
        /// First byte of the message not yet delivered; set back to 0 after every receive pass and
        /// by Close.
        /// </summary>
        Int32 _startBufferOffset = 0;

        /// <summary>
        /// mode is the reason passed to listeners; the shown code raises it only with 1, on a
        /// zero-byte receive.
        /// </summary>
        public delegate void OnDisconnectedEventHandler(Int32 mode);
        public delegate void OnResponseReceivedEventHandler(byte[] data);

        /// <summary>
        /// Each call gets a freshly allocated array holding one whole message, header included, so
        /// a handler may keep it.
        /// </summary>
        public event OnResponseReceivedEventHandler OnResponseReceived;
        public event OnDisconnectedEventHandler OnDisconnected;

        /// <summary>
        /// Reads through _tcpClient, which is null before Connect and after a Close that found the
        /// socket connected, so reading this property then throws NullReferenceException.
        /// </summary>
        public bool IsConnected { get { return this._tcpClient.IsConnected; } }

        public void Connect(string ipAddress, Int32 port)
        { 
            Debug.WriteLine("VNP DeviceSession : SERVER IPADDRESS = {0}", (object)ipAddress);

            // Any address containing a colon is treated as an IPv6 literal. Everything else, host
            // names included, gets an IPv4 client before being wrapped in a DnsEndPoint.
            if (ipAddress.Contains(":") == true)
                this._tcpClient = new TCPClient(AddressFamily.InterNetworkV6, true, 255, 65535);
            else					
                this._tcpClient = new TCPClient(AddressFamily.InterNetwork, true, 255, 65535);

            DnsEndPoint serverAddress = new DnsEndPoint(ipAddress, port);

            // Two handler overloads share this name; the NetworkOperationCompleteArgs delegate
            // type decides which one gets bound.
            _tcpClient.OnReceive += new EvtaFen.Network.NetworkOperationCompleteArgs(_tcpClient_OnReceive);

            _tcpClient.Connect(serverAddress, true);
        }

        private void _tcpClient_OnReceive(object sender, EvtaFen.Network.TransportCompletionParameters CompletionParameters)
        {
            // Count bytes are taken from the start of the underlying array.
            byte[] receivedBuf = CompletionParameters.Buffer.Array;
            Int32 receivedBytes = CompletionParameters.Buffer.Count;

            try
            {                 
                // ---------------------
                // Server가 Close 됨 
                // ---------------------
                if (receivedBytes == 0)
                {
                    Debug.WriteLine("******************** Device Session was disconnected at {0} ********************", (object)DateTime.Now.ToString());

                    // Listeners get mode 1. Any partial message stays buffered until Close resets
                    // the offsets.
                    if (OnDisconnected != null)
                        OnDisconnected(1);

                    return;
                } 
                 
                // --------------------------------------
                // Data를 받았을 경우 
                // --------------------------------------
                System.Buffer.BlockCopy(receivedBuf, 0, _abytBuffer, _bufferOffset, receivedBytes);
                // Appends after earlier unparsed bytes. If the chunk would run past the buffer
                // end, the copy above throws before this line, and the catch logs it with both
                // offsets unchanged.
                _bufferOffset += receivedBytes;

                // Delivers as many complete messages as the buffer holds and stops at the first
                // partial one. Example: with 100 bytes buffered and a first payload length of 12,
                // one 52-byte message goes out and the start moves to 52. The remaining 48 bytes
                // still hold a full header, so the next length is read too.
                while (true)
                {
                    // --------------------------
                    // header의 size보다 작은면
                    // --------------------------
                    if ((_bufferOffset - _startBufferOffset) < VNPHeader.GetSize())
                        break;

                    // --------------------------
                    // packet size (length)
                    // --------------------------
                    byte[] abytLength = new byte[4];
                    // The payload length sits at header bytes 23..26, the offset where VNPHeader
                    // writes it. BitConverter reads it back in host byte order, matching how it
                    // was written.
                    System.Buffer.BlockCopy(_abytBuffer, _startBufferOffset + 23, abytLength, 0, abytLength.Length);
                    Int32 nPacketSize = System.BitConverter.ToInt32(abytLength, 0);

                    // The whole message needs header plus payload from the start offset. Example:
                    // length 12 needs 40 + 12 = 52 bytes; with only 45 buffered, the loop stops
                    // and waits for the next chunk.
                    if ((_bufferOffset - _startBufferOffset) < (VNPHeader.GetSize() + nPacketSize))
                        break;

                    // --------------------------
                    // header + packet = complete
                    // --------------------------
                    byte[] abytPacket = new byte[VNPHeader.GetSize() + nPacketSize];
                    // The copy includes the 40-byte header, so handlers can read command and
                    // response fields themselves.
                    System.Buffer.BlockCopy(_abytBuffer, _startBufferOffset, abytPacket, 0, abytPacket.Length);

                    if (OnResponseReceived != null)
                        OnResponseReceived(abytPacket);

                    // Moves past the delivered message. The bytes stay in the buffer until the
                    // compaction below.
                    _startBufferOffset += (VNPHeader.GetSize() + nPacketSize);

                    // Waits 10 ms after each message on the thread running this callback, so a
                    // chunk holding n messages keeps the callback busy for at least n × 10 ms.
                    System.Threading.Thread.Sleep(10);
                }
                 
                 // Moves the leftover partial message to index 0. Example: _bufferOffset 70 and
                 // _startBufferOffset 52 copy 18 bytes to the front, leaving _bufferOffset 18 and
                 // _startBufferOffset 0. BlockCopy handles the overlapping source and destination
                 // inside the same array.
                 System.Buffer.BlockCopy(_abytBuffer, _startBufferOffset, _abytBuffer, 0, (_bufferOffset - _startBufferOffset)); 
                 _bufferOffset -= _startBufferOffset; 
                 _startBufferOffset = 0; 

            }
            catch (Exception e)
            {
                // An exception thrown by an OnResponseReceived handler also ends up here. It skips
                // both the offset advance and the compaction, so the next receive parses again
                // from the same start and delivers that message a second time.
                Debug.WriteLine("Device Session OnReceive failed [StartOffset = {0}, BufferOffset = {1}] ==> ", _startBufferOffset, _bufferOffset);
                Debug.WriteLine(e.ToString());
            }
        }

        // --------------------------------------
        // TCP 
        // --------------------------------------
        public void Close()
        {
            // Only a connected client is closed. An already disconnected client keeps its
            // reference and its subscription.
            if ((null != this._tcpClient) && 
                (this._tcpClient.IsConnected == true))
            {
                this._tcpClient.Close();
                // A new delegate over the same instance method compares equal to the one added in
                // Connect, so -= removes that subscription.
                this._tcpClient.OnReceive -= new EvtaFen.Network.NetworkOperationCompleteArgs(_tcpClient_OnReceive);
                this._tcpClient = null;
            }

            // ------------------------------------
            // need to initialize
            // 이전 message 오는 수가 있슴 
            // ------------------------------------
            _bufferOffset = 0;
            // Both offsets are reset even when no client was closed, so leftover bytes never get
            // glued to the next connection's data.
            _startBufferOffset = 0;
        }

        /// <summary>
        /// Same framing as the handler above, for completions that hand over a plain array and byte
        /// count. Both overloads write the same buffer and offsets, so any framing change has to be
        /// made in both.
        /// </summary>
        private void _tcpClient_OnReceive(object sender, byte[] buffer, Int32 bytesTransferred)
        {
            // --------------------------------------
            // Data를 받았을 경우 
            // --------------------------------------
            try
            {
                // ---------------------
                // Server가 Close 됨 
                // ---------------------
                if (bytesTransferred == 0)
                {
                    Debug.WriteLine("******************** Device Session was disconnected at {0} ********************", DateTime.Now.ToString());

                    if (OnDisconnected != null)
                        OnDisconnected(1);

                    return;
                }

                 

                // --------------------------------------
                // Data를 받았을 경우 
                // --------------------------------------
                System.Buffer.BlockCopy(buffer, 0, _abytBuffer, _bufferOffset, bytesTransferred);
                _bufferOffset += bytesTransferred;
                while (true)
                {
                    // --------------------------
                    // header의 size보다 작은면
                    // --------------------------
                    if ((_bufferOffset - _startBufferOffset) < VNPHeader.GetSize())
                        break;

                    // --------------------------
                    // packet size (length)
                    // --------------------------
                    byte[] abytLength = new byte[4];
                    System.Buffer.BlockCopy(_abytBuffer, _startBufferOffset + 23 , abytLength, 0, abytLength.Length);

                    Int32 nPacketSize = System.BitConverter.ToInt32(abytLength, 0);

                    if ((_bufferOffset - _startBufferOffset) < (VNPHeader.GetSize() + nPacketSize))
                        break;

                    // --------------------------
                    // header + packet = complete
                    // --------------------------
                    byte[] abytPacket = new byte[VNPHeader.GetSize() + nPacketSize];

                    System.Buffer.BlockCopy(_abytBuffer, _startBufferOffset, abytPacket, 0, abytPacket.Length);

                    if (OnResponseReceived != null)
                        OnResponseReceived(abytPacket);

                    _startBufferOffset += (VNPHeader.GetSize() + nPacketSize);

                    System.Threading.Thread.Sleep(10);
                }

                 // Same compaction as above; it keeps unparsed data starting at index 0 between
                 // callbacks.
                 System.Buffer.BlockCopy(_abytBuffer, _startBufferOffset, _abytBuffer, 0, (_bufferOffset - _startBufferOffset)); 
                 _bufferOffset -= _startBufferOffset; 
                 _startBufferOffset = 0; 

                 

            }
            catch (Exception e)
            {
                Debug.WriteLine("Device Session OnReceive failed [StartOffset = {0}, BufferOffset = {1}] ==> ", _startBufferOffset, _bufferOffset);
                Debug.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Login is written before the receive chain starts, so this class starts no receive until
        /// the request is sent. A name or password longer than 21 UTF-8 bytes makes the encoding
        /// call throw, and nothing is sent.
        /// </summary>
        public void SendLogInRequest(string userName, string userPassword)
        {
            byte[] abytUsername = VNPEncryption.EncryptUsername(userName);
            byte[] abytPassword = VNPEncryption.EncryptPassword(userPassword);

            // The two-argument header uses Request direction with zeroed ObjectID and
            // DeviceSessionID. Its length field equals the login body size that follows.
            VNPHeader vnpSendHeader = new VNPHeader(CommandID.CMD_LOGIN, VNPReqLogin.GetSize());
            VNPReqLogin vnpReqLogin = new VNPReqLogin(abytUsername, abytPassword);

            this._tcpClient.Send(vnpSendHeader.ToByte());
            this._tcpClient.Send(vnpReqLogin.ToByte());

            this._tcpClient.StartReceiveChain();

            Debug.WriteLine("SendLoginRequest : username = {0}", userName);
        }

        /// <summary>
        /// Uses the same command as a media request, but the body is built from the media session
        /// ID alone. Like every Send method except login, it marks the header Response and carries
        /// the caller's ObjectID and DeviceSessionID.
        /// </summary>
        public void SendMediaClose(byte[] abytObjectID, byte[] abytDeviceSessionID, Int32 mediaSessionID)
        {
            VNPHeader vnpSendHeaderMedia = new VNPHeader(
                CmdResDirection.Response,
                CommandID.CMD_MEDIA_REQUEST,
                abytObjectID,
                abytDeviceSessionID,
                VNPMediaRequest.GetSize());

            VNPMediaRequest vnpReqMedia = new VNPMediaRequest(mediaSessionID);

            this._tcpClient.Send(vnpSendHeaderMedia.ToByte());
            this._tcpClient.Send(vnpReqMedia.ToByte());

        }
        /// <summary>
        /// Live request. The body repeats the ObjectID next to mode, connection pair and profile.
        /// The header length is VNPMediaRequest.GetSize() for all three media message builders.
        /// </summary>
        public void SendMediaRequest(Int32 mode, Int32 connPairID, byte[] abytObjectID, byte[] abytDeviceSessionID, Int32 profileID)
        { 
            VNPHeader vnpSendHeaderMedia = new VNPHeader(
                CmdResDirection.Response,
                CommandID.CMD_MEDIA_REQUEST,
                abytObjectID,
                abytDeviceSessionID,
                VNPMediaRequest.GetSize());

            VNPMediaRequest vnpReqMedia = new VNPMediaRequest(mode, 
                                                                connPairID, 
                                                                abytObjectID, 
                                                                profileID);
             
            this._tcpClient.Send(vnpSendHeaderMedia.ToByte());
            this._tcpClient.Send(vnpReqMedia.ToByte());
        }

        // Search Media Request
        public void SendMediaRequest(Int32 mode, Int32 connPairID, byte[] abytObjectID, byte[] abytDeviceSessionID, Int32 profileID, 
            byte[] abytStarttime, byte[] abytEndtime, Int32 eventType)
        { 
            VNPHeader vnpSendHeaderMedia = new VNPHeader(
                CmdResDirection.Response,
                CommandID.CMD_MEDIA_REQUEST,
                abytObjectID,
                abytDeviceSessionID,
                VNPMediaRequest.GetSize());

            // Passes 0 in the profile position. The profileID argument shows up only in the debug
            // line below.
            VNPMediaRequest vnpReqMedia = new VNPMediaRequest(mode, 
                                                                connPairID, 
                                                                abytObjectID, 
                                                                0,
                                                                abytStarttime, 
                                                                abytEndtime, 
                                                                eventType);   // event_type         
             
            this._tcpClient.Send(vnpSendHeaderMedia.ToByte());
            this._tcpClient.Send(vnpReqMedia.ToByte());

            Debug.WriteLine("SendMediaRequest mode={0} connPairID={1} profileID={2}", mode, connPairID, profileID);
        }

        /// <summary>
        /// Search playback control: SEARCH_PLAY with the given start time, under
        /// CMD_SEARCH_CONTROL.
        /// </summary>
        public void SendMediaSearchPlay(Int32 mediaSessionID,byte[] abytObjectID, byte[] abytDeviceSessionID, byte[] starttime)
        { 
            VNPHeader vnpSendHeaderSearch = new VNPHeader(
                CmdResDirection.Response,
                CommandID.CMD_SEARCH_CONTROL,
                abytObjectID,
                abytDeviceSessionID,
                VNPSearchControl.GetSize());

            VNPSearchControl vnpReqSearch = new VNPSearchControl(mediaSessionID,
                                                                    SearchControlCommandID.SEARCH_PLAY,
                                                                    1,
                                                                    starttime);
             
            this._tcpClient.Send(vnpSendHeaderSearch.ToByte());
            this._tcpClient.Send(vnpReqSearch.ToByte());

            Debug.WriteLine("SendMediaSearchPlay mediaSessionID={0}", mediaSessionID);
        }

        public void SendMediaSearchPause(Int32 mediaSessionID, 
                                        byte[] abytObjectID, 
                                        byte[] abytDeviceSessionID,
                                        byte[] starttime)
        {
            VNPHeader vnpSendHeaderSearch = new VNPHeader(
                CmdResDirection.Response,
                CommandID.CMD_SEARCH_CONTROL,
                abytObjectID,
                abytDeviceSessionID,
                VNPSearchControl.GetSize());

            // Pause is sent to the device as SEARCH_STOP.
            VNPSearchControl vnpReqSearch = new VNPSearchControl(mediaSessionID,
                                                                    SearchControlCommandID.SEARCH_STOP,
                                                                    1,
                                                                     starttime);
             
            this._tcpClient.Send(vnpSendHeaderSearch.ToByte());
            this._tcpClient.Send(vnpReqSearch.ToByte());

            Debug.WriteLine("SendMediaSearchPause mediaSessionID={0}", mediaSessionID);
        }


        /// <summary>
        /// Header only, with payload length 0, so a single send goes out.
        /// </summary>
        public void SendHeartBeatRequest(byte[] abytObjectID, byte[] abytDeviceSessionID)
        { 
            VNPHeader vnpSendHeader = new VNPHeader(
                CmdResDirection.Response,
                CommandID.CMD_HEARTBEAT,
                abytObjectID,
                abytDeviceSessionID,
                0);

            this._tcpClient.Send(vnpSendHeader.ToByte());
        }


        // -----------------------------------------
        // Control : PTZ, AreaZoom, Preset
        // -----------------------------------------
        public void SendPtzRequest(byte[] abytObjectID, byte[] abytDeviceSessionID, PTZCommand ptzCmd, Int32 value)
        {

            // The PTZ command becomes header byte 21 through the sub-command constructor, and
            // value travels in the body.
            VNPHeader vnpSendHeader = new VNPHeader(
                CmdResDirection.Response,
                CommandID.CMD_PTZ,
                ptzCmd,
                abytObjectID,
                abytDeviceSessionID,
                VNPPtzValue.GetSize());

            VNPPtzValue vnpPtzValue = new VNPPtzValue(value);
            this._tcpClient.Send(vnpSendHeader.ToByte());
            this._tcpClient.Send(vnpPtzValue.ToByte());

            Debug.WriteLine("SendPtzRequest PTZ_CMD={0} value={1}", ptzCmd, value);
        }

    

        public void SendPowerPtzRequest(byte[] abytObjectID, byte[] abytDeviceSessionID, Int32 x, Int32 y, Int32 zoom)
        {

            // The sub-command is always STOP for CMD_PTZ_PWR; x, y and zoom in the body describe
            // the move.
            VNPHeader vnpSendHeader = new VNPHeader(
                                                    CmdResDirection.Response,
                                                    CommandID.CMD_PTZ_PWR,
                                                    PTZCommand.STOP,
                                                    abytObjectID,
                                                    abytDeviceSessionID,
                                                    VNPPowerPtzValue.GetSize());

            VNPPowerPtzValue vnpPowerPtzValue = new VNPPowerPtzValue(x, y, zoom);

            this._tcpClient.Send(vnpSendHeader.ToByte());
            this._tcpClient.Send(vnpPowerPtzValue.ToByte());

            Debug.WriteLine("SendPowerPtzRequest x={0} y={1} zoom={2}", x, y, zoom);
        }


        public void SendAreazoomGetPosRequest(byte[] abytObjectID, byte[] abytDeviceSessionID)
        {

            // Header-only request with length 0 and sub-command GET_POSITION (1).
            VNPHeader vnpSendHeader = new VNPHeader(
                CmdResDirection.Response,
                CommandID.CMD_AREA_ZOOM,
                AreazoomCommand.GET_POSITION,
                abytObjectID,
                abytDeviceSessionID,
                0);

            this._tcpClient.Send(vnpSendHeader.ToByte());

            Debug.WriteLine("SendAreazoomGetPosRequest");
        }

        public void SendAreazoomMoveRequest(byte[] abytObjectID, byte[] abytDeviceSessionID, Int32 x, Int32 y, Int32 zoom)
        {

            VNPHeader vnpSendHeader = new VNPHeader(
                CmdResDirection.Response,
                CommandID.CMD_AREA_ZOOM,
                AreazoomCommand.MOVE_POSITION,
                abytObjectID,
                abytDeviceSessionID,
                VNPAreazoomValue.GetSize());

            VNPAreazoomValue vnpAreazoomValue = new VNPAreazoomValue(x, y, zoom);

            this._tcpClient.Send(vnpSendHeader.ToByte());
            this._tcpClient.Send(vnpAreazoomValue.ToByte());

            // Logs coordinates in hex, so x = 255 prints as FF.
            Debug.WriteLine("SendAreazoomMoveRequest x={0:X} y={1:X} zoom={2:X}", x, y, zoom); 
        }

        public void SendAreazoomMoveRequest2(byte[] abytObjectID, byte[] abytDeviceSessionID, 
                Int32 left, Int32 top, Int32 right, Int32 bottom, Int32 screen_width, Int32 screen_height, Int32 src_width, Int32 src_height)
        {
            // Sub-command SUBCMD_PTZ_AREA_ZOOMIN (5) under CMD_AREA_ZOOM. The body carries the
            // selected rectangle together with both screen and source sizes.
            VNPHeader vnpSendHeader = new VNPHeader(
                CmdResDirection.Response,
                CommandID.CMD_AREA_ZOOM,
                AreazoomCommand2.SUBCMD_PTZ_AREA_ZOOMIN,
                abytObjectID,
                abytDeviceSessionID,
                VNPAreazoomValue2.GetSize());

            VNPAreazoomValue2 vnpAreazoomValue = new VNPAreazoomValue2(left, top, right, bottom, screen_width, screen_height, src_width, src_height);

            this._tcpClient.Send(vnpSendHeader.ToByte());
            this._tcpClient.Send(vnpAreazoomValue.ToByte());
        }

        public void SendPresetRequest(byte[] abytObjectID, byte[] abytDeviceSessionID, 
            PresetCommand presetCmd, Int32 presetIndex, string presetName)
        {

            VNPHeader vnpSendHeader = new VNPHeader(
                CmdResDirection.Response,
                CommandID.CMD_PRESET,
                presetCmd,
                abytObjectID,
                abytDeviceSessionID,
                VNPPresetUnit.GetSize());

            // Index and name travel in the body; the command itself goes in header byte 21.
            VNPPresetUnit vnpPresetUnit = new VNPPresetUnit(presetIndex, presetName);

            this._tcpClient.Send(vnpSendHeader.ToByte());
            this._tcpClient.Send(vnpPresetUnit.ToByte());

            Debug.WriteLine("SendPresetRequest PRESET_CMD={0} index={1} name={2}", presetCmd, presetIndex, presetName);
        }

        public void SendAutoPanRequest(byte[] abytObjectID, byte[] abytDeviceSessionID, AutoPanCommand autoPanCmd)
        {
            // AutoPan, scan and pattern requests send a preset-shaped body with index 0 and a null
            // name. This keeps the sent payload the size the header declares.
            VNPHeader vnpSendHeader = new VNPHeader(
                CmdResDirection.Response,
                CommandID.CMD_AUTOPAN,
                autoPanCmd,
                abytObjectID,
                abytDeviceSessionID,
                VNPPresetUnit.GetSize());

            // -----------------------------------------
            // autopan은 모두 Null 때문에 사용되지 않음
            // -----------------------------------------
            VNPPresetUnit vnpPresetUnit = new VNPPresetUnit(0, null);

            this._tcpClient.Send(vnpSendHeader.ToByte());
            this._tcpClient.Send(vnpPresetUnit.ToByte());

            Debug.WriteLine("SendAutoPanRequest AUTOPAN_CMD={0}", autoPanCmd);
        }

        public void SendScanRequest(byte[] abytObjectID, byte[] abytDeviceSessionID, ScanCommand scanCmd)
        {
            VNPHeader vnpSendHeader = new VNPHeader(
                CmdResDirection.Response,
                CommandID.CMD_SCAN,
                scanCmd,
                abytObjectID,
                abytDeviceSessionID,
                VNPPresetUnit.GetSize());

            // -----------------------------------------
            // autopan은 모두 Null 때문에 사용되지 않음
            // -----------------------------------------
            VNPPresetUnit vnpPresetUnit = new VNPPresetUnit(0, null);

            this._tcpClient.Send(vnpSendHeader.ToByte());
            this._tcpClient.Send(vnpPresetUnit.ToByte());

            Debug.WriteLine("SendScanRequest SCAN_CMD={0}", scanCmd);
        }

        public void SendPatternRequest(byte[] abytObjectID, byte[] abytDeviceSessionID, PatternCommand patternCmd)
        {
            VNPHeader vnpSendHeader = new VNPHeader(
                CmdResDirection.Response,
                CommandID.CMD_PATTERN,
                patternCmd,
                abytObjectID,
                abytDeviceSessionID,
                VNPPresetUnit.GetSize());

            // -----------------------------------------
            // autopan은 모두 Null 때문에 사용되지 않음
            // -----------------------------------------
            VNPPresetUnit vnpPresetUnit = new VNPPresetUnit(0, null);

            this._tcpClient.Send(vnpSendHeader.ToByte());
            this._tcpClient.Send(vnpPresetUnit.ToByte());

            Debug.WriteLine("SendPatternRequest SCAN_CMD={0}", patternCmd);
        }

        public void SendProprietaryMsgRequest(byte[] abytObjectID, byte[] abytDeviceSessionID, Int32 subCmd)
        {

            // The int is cast to AreazoomCommand so it can reach the Enum parameter. VNPHeader
            // then writes it to byte 21 with Convert.ToByte, which throws OverflowException for
            // values outside 0–255.
            VNPHeader vnpSendHeader = new VNPHeader(
                CmdResDirection.Response,
                CommandID.CMD_PTZ_MOVE,
                (AreazoomCommand)subCmd,
                abytObjectID,
                abytDeviceSessionID,
                2);

            VNPProprietaryMsg vnpProprietaryMsg = new VNPProprietaryMsg(9, 0);

            this._tcpClient.Send(vnpSendHeader.ToByte());
            this._tcpClient.Send(vnpProprietaryMsg.ToByte());
             
            Debug.WriteLine("SendProprietaryMsgRequest {0}", subCmd);
        } 
    }
}
