/*
 * Uploads a file over TCP as one media packet, sent in fixed-size chunks. Connect opens an IPv4 or
 * IPv6 socket and sends a reset command tagged with session pair 150; no receive or error handler
 * is attached. Send writes three nested length headers and then calls SendFile. SendFile streams
 * the file body in pieces of up to 8,192 bytes, retrying a failed piece until it is sent or the
 * connection drops. MediaSessionID must be set before Send, because it goes into the outer header.
 */
using System;
using System.Net;
using System.Net.Sockets;
using EvtaFen.Network;
using System.IO;
using System.Threading;

namespace SELRELIA.DRAMEREL.VNPStreamer
{
    public class VeldeVioSession
    {
        /// <summary>
        /// Put into the reset command's header by Connect; VNPMediaSession uses 100 instead.
        /// </summary>
        private readonly int SESSION_PAIR_ID = 150;
        
        int _mediaSessionID;
        bool _isReady;

        /// <summary>
        /// Reads through _tcpClient, so it throws NullReferenceException before Connect or after
        /// Close.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return _tcpClient.IsConnected;
            }
        }

        public bool IsReady
        {
            get { return _isReady; }
            set { _isReady = value; }
        }

        public int MediaSessionID
        {
            get
            {
                return _mediaSessionID;
            }
            set { _mediaSessionID = value; }
        }

        TCPClient _tcpClient;

        /// <summary>
        /// File length, bytes already sent, and the stream being sent. SendFile reads and advances
        /// these, so a later SendFile call resumes where the last one stopped.
        /// </summary>
        int _totalLength;
        int _sendOffset;
        FileStream _fs;

        public int GetSessionPairID()
        {
            return SESSION_PAIR_ID;
        }

        public void Connect(string ipAddress, int port, byte[] abytDeviceSessionID)
        {
            System.Diagnostics.Debug.WriteLine("VNP FirmwareUpgradeSessionSession : SERVER IPADDRESS = {0}", (object)ipAddress);
                
            if(ipAddress.Contains(":"))
            {
                _tcpClient = new TCPClient(System.Net.Sockets.AddressFamily.InterNetworkV6, true, 255, 65535);
            }
            else
            {
                _tcpClient = new TCPClient(System.Net.Sockets.AddressFamily.InterNetwork, true, 255, 65535);
            }
            
            DnsEndPoint ep = new DnsEndPoint(ipAddress, port);
            _tcpClient.Connect(ep, true);

            //Send RESET COMMAND
            byte[] abytPayload = new byte[10];
            VNPHeader vnpHeadRes = new VNPHeader(2, CommandID.CMD_MOTION_RESET, abytPayload, abytDeviceSessionID, SESSION_PAIR_ID, 0);
            _tcpClient.Send(vnpHeadRes.ToByte());
        }

        /// <summary>
        /// Lengths are built from (int)fs.Length, so the file must fit in an int. Example with
        /// upload header size U, file-data header size F and a 10,000-byte file: the outer header
        /// carries U + F + 10,000, the upload header F + 10,000, and the file header 10,000. The
        /// call blocks for the 3 s wait plus the whole transfer.
        /// </summary>
        public void Send(FileStream fs)
        {
            System.Threading.Thread.Sleep(3000);
            VNPMediaHeader header = new VNPMediaHeader(_mediaSessionID, 0, 1, VNPFirmwareUploadHeader.GetSize() + VNPFileDataHeader.GetSize() + (int)fs.Length);
            _tcpClient.Send(header.ToByte());

            VNPFirmwareUploadHeader fwHeader = new VNPFirmwareUploadHeader(VNPFileDataHeader.GetSize() + (int)fs.Length);
            _tcpClient.Send(fwHeader.ToByte());

            VNPFileDataHeader fileHeader = new VNPFileDataHeader((int)fs.Length);
            _tcpClient.Send(fileHeader.ToByte());

            _totalLength = (int)fs.Length;
            _sendOffset = 0;
            _fs = fs;
            
            SendFile();           
        }

        public void SendFile()
        {                      
            int firstTime = 0;            
            while(true)
            {
                // Read Binary file
                if(_totalLength > _sendOffset)
                {
                    byte[] filePart;
                    AsyncResult result;

                    do
                    {
                        // Chunks are at most 8,192 bytes: a 20,000-byte file goes out as 8,192,
                        // 8,192 and 3,616.
                        filePart = new byte[_totalLength - _sendOffset > 8192 ? 8192 : _totalLength - _sendOffset];
                        _fs.Read(filePart, 0, filePart.Length);
                        result = _tcpClient.Send(filePart);

                        // After the first chunk only, sending pauses for 7 s, whether that send
                        // succeeded or not.
                        if(firstTime == 0)
                        {
                            Thread.Sleep(7000);
                        }
                        firstTime = 1;
                      
                        if(result == AsyncResult.Error)
                        {
                            System.Diagnostics.Debug.WriteLine("Send Error at " + _sendOffset + ", # of bytes : " + filePart.Length);
                            // Rewinds the stream by the failed chunk so the next pass re-reads the
                            // same bytes; _sendOffset is unchanged. If the connection is gone it
                            // returns at that point, and a later SendFile call resends the chunk.
                            _fs.Seek(-(filePart.Length), SeekOrigin.Current);
                            if(!_tcpClient.IsConnected)
                            {
                                return;
                            }
                            Thread.Sleep(50);
                            continue;
                        }
                        else
                        {
                            break;
                        }                                           
                    }
                    while(true);
                    // Counts a chunk only after Send reported no error.
                    _sendOffset += filePart.Length;

                    System.Diagnostics.Debug.WriteLine("Firmware file sending successful size[{0}]", filePart.Length);
                }
                else
                {   // All file has sent !!!
                    System.Diagnostics.Debug.WriteLine("Firmware file sending successful total size[{0}]", _fs.Length);
                    break;
                }
                
                // Waits 50 ms between chunks, so the 20,000-byte example takes about 7.15 s after
                // the headers.
                Thread.Sleep(50);                
            }                   
        }

        /// <summary>
        /// Closes a connected client and clears it; a client that is no longer connected is kept.
        /// The FileStream passed to Send is not closed here, so the caller still owns it.
        /// </summary>
        public void Close()
        {
            if(_tcpClient != null && _tcpClient.IsConnected == true)
            {
                _tcpClient.Close();
                _tcpClient = null;
            }            
        }

    }
}
