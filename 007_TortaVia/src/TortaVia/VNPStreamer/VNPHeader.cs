/*
 * Declares the direction values, command sub-codes and codec numbers used on the device socket,
 * plus VNPHeader, which fills a 40-byte array for one outgoing message. Every VNPHeader
 * constructor ends in the Int32-direction constructor. That constructor writes direction, IDs,
 * command, length and session pair ID, and the Enum overload then adds the sub-command byte.
 * VNPDeviceSession sends ToByte() before each body and reads the length back from the same offset
 * when parsing replies.
 */
using System;

namespace SELRELIA.DRAMEREL.VNPStreamer
{
    // ----------------------------------
    // CmdResDirection
    // ----------------------------------
    public enum CmdResDirection
    {
        /// <summary>
        /// Written as header byte 0.
        /// </summary>
        Request = 1,
        Response = 2,
        Notify = 3,
        NotifyResponse = 4,
    }

    // ----------------------------------
    // AutoPan Command
    // ----------------------------------
    public enum AutoPanCommand:int
    {
        START = 6,
        /// <summary>
        /// Takes the next value, 7.
        /// </summary>
        STOP,
    }
 
    // ----------------------------------
    // AreazoomCommand
    // ----------------------------------
    public enum AreazoomCommand:int
    {
        GET_POSITION = 1,
        MOVE_POSITION = 2,
    }

    public enum AreazoomCommand2 : int
    {
        SUBCMD_PTZ_GET_POS_PRECISION = 3,
        SUBCMD_PTZ_SET_POS_PRECISION = 4,
        SUBCMD_PTZ_AREA_ZOOMIN = 5,
        SUBCMD_PTZ_DIR = 6,
    }
     
     
    // ----------------------------------
    // CodecType
    // ----------------------------------
    public enum CodecType:int 
    {
        NONE = 0,
        AAC = 18,   // the playback audio the WebViewer asks for; no VNP frame of this code carries it
        H264 = 7,
        MPEG4 = 3,
        MJPEG = 2,
        G711_APLAW = 16,
        G711_MULAW = 17,
    }

    // ----------------------------------
    // VNPHeader : the 40 bytes before every message on the device (control) socket, little-endian
    //   [0] direction, [5..14] ObjectID, [15..16] DeviceSessionID, [20] CommandID, [21] sub-command,
    //   [23..26] payload length, [36] session pair id, [38..39] response code (0 = OK); the other bytes stay 0
    // ----------------------------------
    public class VNPHeader
    {
        /// <summary>
        /// Sized by GetSize, the same value the receive parser in VNPDeviceSession uses, so header
        /// writing and parsing agree through that one method.
        /// </summary>
        private byte[] _abytHeader = new byte[GetSize()];

        /// <summary>
        /// Login form: Request direction, all-zero 10-byte ObjectID and 2-byte session ID, pair ID
        /// 0.
        /// </summary>
        public VNPHeader(CommandID commandID, Int32 length)
            : this(CmdResDirection.Request, commandID, new byte[10], new byte[2], length)
        {
        }

        public VNPHeader(CmdResDirection direction, CommandID commandID, byte[] abytObjectID, byte[] abytDeviceSessionID, Int32 length)
            : this((Int32)direction, commandID, abytObjectID, abytDeviceSessionID, 0, length)
        {
        }

        // subCommand: PTZCommand, PresetCommand, AutoPanCommand, ScanCommand, PatternCommand, AreazoomCommand(2)
        public VNPHeader(CmdResDirection direction, CommandID commandID, Enum subCommand, byte[] abytObjectID, byte[] abytDeviceSessionID, Int32 length)
            : this(direction, commandID, abytObjectID, abytDeviceSessionID, length)
        {
            // Runs after the chained constructor has filled the rest. Convert.ToByte throws
            // OverflowException for a sub-command value below 0 or above 255.
            _abytHeader[21] = Convert.ToByte(subCommand);
        }

        public VNPHeader(CmdResDirection direction, CommandID commandID, byte[] abytObjectID, byte[] abytDeviceSessionID, Int32 sessionPairID, Int32 length)
            : this((Int32)direction, commandID, abytObjectID, abytDeviceSessionID, sessionPairID, length)
        {
        }

        public VNPHeader(Int32 direction, CommandID commandID, byte[] abytObjectID, byte[] abytDeviceSessionID, Int32 sessionPairID, Int32 length)
        {
            _abytHeader[0] = (byte)direction;
            // Exactly 10 ObjectID bytes and 2 session bytes are copied. A shorter array makes
            // BlockCopy throw ArgumentException, and extra bytes are ignored.
            Buffer.BlockCopy(abytObjectID, 0, _abytHeader, 5, 10);
            Buffer.BlockCopy(abytDeviceSessionID, 0, _abytHeader, 15, 2);
            _abytHeader[20] = (byte)commandID;
            // BitConverter writes the four bytes in host byte order, the same order the parser
            // uses to read them back.
            BitConverter.GetBytes(length).CopyTo(_abytHeader, 23);
            // Only the low byte is kept, so pair ID 300 is written as 44.
            _abytHeader[36] = (byte)sessionPairID;
        }

        public static Int32 GetSize()
        {
            return 40;
        }

        public byte[] ToByte()
        {
            // Returns the internal array itself, not a copy, so any change made by the caller
            // alters this header.
            return _abytHeader;
        }
    }
}
