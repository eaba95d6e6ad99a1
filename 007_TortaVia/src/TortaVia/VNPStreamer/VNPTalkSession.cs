/*
 * Opens a TCP connection to a server, sends one VNPHeader right after connecting, and then sends
 * each payload as a VNPMediaHeader followed by the raw bytes. Connect creates the client that
 * IsConnected, Send and Close all use, so it must run first. MediaSessionID should be set before
 * Send because every media header carries it.
 */
using System;
using System.Net;

using System.Diagnostics;

using System.Net.Sockets;
using EvtaFen.Network;

namespace SELRELIA.DRAMEREL.VNPStreamer
{
     public class VNPTalkSession 
    {
        /// <summary>
        /// Fixed value 200, sent in the header written by Connect and returned by GetSessionPairID.
        /// </summary>
        private readonly int SESSION_PAIR_ID = 200;

        private int _mediaSessionID;
         
        // --------------------------------------
        // TCP
        // --------------------------------------
        TCPClient _tcpClient;
        public bool IsConnected { get { return this._tcpClient.IsConnected; } }
        public int MediaSessionID
        {
            get { return _mediaSessionID; }
            set { _mediaSessionID = value; }
        }

        public int GetSessionPairID()
        {
            return SESSION_PAIR_ID;
        }
         
        public void Connect(string ipAddress, int port, byte[] abytDeviceSessionID)
        {
            Debug.WriteLine("VNP TalkSession : SERVER IPADDRESS = {0}", (object)ipAddress);

            // Any colon in the address string selects an IPv6 socket; an address without one gets
            // IPv4.
            if (ipAddress.Contains(":") == true)
                this._tcpClient = new TCPClient(AddressFamily.InterNetworkV6, true, 255, 65535);
            else
                this._tcpClient = new TCPClient(AddressFamily.InterNetwork, true, 255, 65535);

            DnsEndPoint serverAddress = new DnsEndPoint(ipAddress, port);

            _tcpClient.Connect(serverAddress, true);

            // *******************************************************
            // Required for NAT binding table
            // *******************************************************
            byte[] abytNull = new byte[10];
            // Header fields: Response direction, CMD_MOTION_RESET, ten zero bytes, the caller's
            // device session ID, the pair ID and 0.
            VNPHeader vnpSendHeader = new VNPHeader(CmdResDirection.Response,
                                                    CommandID.CMD_MOTION_RESET,
                                                    abytNull,
                                                    abytDeviceSessionID,
                                                    SESSION_PAIR_ID,
                                                    0);
            this._tcpClient.Send(vnpSendHeader.ToByte());
        }

        
        public void Send(byte[] packet)
        {     
            // --------------------------------------
            // TCP : Send ----> with HandShake 
            // --------------------------------------
            try
            {
                // Both writes happen inside the try, so a failure on either one, or a null packet,
                // is only written to debug output and the caller is never told. Example: a
                // 320-byte packet is sent as a header holding 320, then the 320 bytes.
                VNPMediaHeader vnpSendHeader = new VNPMediaHeader(this._mediaSessionID, CmdResDirection.Response, 0, packet.Length);
                this._tcpClient.Send(vnpSendHeader.ToByte());
                this._tcpClient.Send(packet);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// A client that is no longer connected is neither closed nor set to null here.
        /// </summary>
        public void Close()
        {
            if ((null != this._tcpClient) && 
                (this._tcpClient.IsConnected == true))
            {
                this._tcpClient.Close();
                this._tcpClient = null;

            } 
        } 
     };  
}
