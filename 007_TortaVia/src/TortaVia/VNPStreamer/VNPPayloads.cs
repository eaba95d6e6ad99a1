using System;
using System.Text;

namespace SELRELIA.DRAMEREL.VNPStreamer
{
    // ----------------------------------
    // The payloads after a VNPHeader on the device (control) socket, little-endian
    // ----------------------------------

    // VNPReqLogin : [0..20] user name, [21..41] password, each as VNPEncryption gives it
    public class VNPReqLogin
    {
        private byte[] _abytLogin = new byte[GetSize()];

        public VNPReqLogin(byte[] abytUsername, byte[] abytPassword)
        {
            Buffer.BlockCopy(abytUsername, 0, _abytLogin, 0, 21);
            Buffer.BlockCopy(abytPassword, 0, _abytLogin, 21, 21);
        }

        public static Int32 GetSize()
        {
            return 42;
        }

        public byte[] ToByte()
        {
            return _abytLogin;
        }
    }

    // VNPMediaRequest : [1] MediaRequestMode, [2] session pair id, [3] profile, [4..13] ObjectID,
    //   [14..49] start time, [50..85] end time (struct tm: Int32 sec, min, hour, mday, mon, year, ...), [86..89] event type,
    //   [96..99] media session id: the one the device opened in its answer; a request with only this closes it
    public class VNPMediaRequest
    {
        private byte[] _abytRequest = new byte[GetSize()];

        public VNPMediaRequest(Int32 mediaSessionID)
        {
            BitConverter.GetBytes(mediaSessionID).CopyTo(_abytRequest, 96);
        }

        public VNPMediaRequest(Int32 mode, Int32 sessionPairID, byte[] abytObjectID, Int32 profileID)
        {
            _abytRequest[1] = (byte)mode;
            _abytRequest[2] = (byte)sessionPairID;
            _abytRequest[3] = (byte)profileID;
            Buffer.BlockCopy(abytObjectID, 0, _abytRequest, 4, 10);
        }

        public VNPMediaRequest(Int32 mode, Int32 sessionPairID, byte[] abytObjectID, Int32 profileID,
            byte[] abytStarttime, byte[] abytEndtime, Int32 eventType)
            : this(mode, sessionPairID, abytObjectID, profileID)
        {
            Buffer.BlockCopy(abytStarttime, 0, _abytRequest, 14, Math.Min(abytStarttime.Length, 36));
            Buffer.BlockCopy(abytEndtime, 0, _abytRequest, 50, Math.Min(abytEndtime.Length, 36));
            BitConverter.GetBytes(eventType).CopyTo(_abytRequest, 86);
        }

        public static Int32 GetSize()
        {
            return 100;
        }

        public byte[] ToByte()
        {
            return _abytRequest;
        }
    }

    // VNPSearchControl : [0] SearchControlCommandID, [1] speed, [4..7] media session id, [8..43] time (struct tm)
    public class VNPSearchControl
    {
        private byte[] _abytControl = new byte[GetSize()];

        public VNPSearchControl(Int32 mediaSessionID, SearchControlCommandID command, Int32 speed, byte[] abytTime)
        {
            _abytControl[0] = (byte)command;
            _abytControl[1] = (byte)speed;
            BitConverter.GetBytes(mediaSessionID).CopyTo(_abytControl, 4);
            Buffer.BlockCopy(abytTime, 0, _abytControl, 8, Math.Min(abytTime.Length, 36));
        }

        public static Int32 GetSize()
        {
            return 44;
        }

        public byte[] ToByte()
        {
            return _abytControl;
        }
    }

    // VNPDeviceEvent (device -> client) : [0..1] EventType, [4..7] alarm port (or IVRule)
    public class VNPDeviceEvent
    {
        public static Int32 GetSize()
        {
            return 8;
        }

        public static ushort GetEventType(byte[] abytEvent)
        {
            return BitConverter.ToUInt16(abytEvent, 0);
        }

        public static Int32 GetAlarmPort(byte[] abytEvent)
        {
            return BitConverter.ToInt32(abytEvent, 4);
        }
    }

    // VNPPresetUnit : [0..9] ObjectID (0 in requests), [10] preset number, [11..26] name (UTF-8, 0-padded).
    // The GETLIST answer is [0..9] ObjectID, [10] count, then one unit per preset.
    public class VNPPresetUnit
    {
        private byte[] _abytUnit = new byte[GetSize()];

        public VNPPresetUnit(Int32 presetIndex, string presetName)
        {
            _abytUnit[10] = (byte)presetIndex;
            if (presetName != null)
            {
                byte[] abytName = Encoding.UTF8.GetBytes(presetName);
                Buffer.BlockCopy(abytName, 0, _abytUnit, 11, Math.Min(abytName.Length, 16));
            }
        }

        public static Int32 GetSize()
        {
            return 27;
        }

        public byte[] ToByte()
        {
            return _abytUnit;
        }
    }

    // VNPProprietaryMsg : [0] message id (UpgradeMessage), [1] its argument, [2..5] message, [6..9] message2.
    // A request carries the first 2 bytes (the header says 2); the answers: temperature (CAMERA_TEMPERATURE, current,
    // base) all 10, firmware upgrade (message, FirmwareType or bytes received) the first 6.
    public class VNPProprietaryMsg
    {
        private byte[] _abytMessage = new byte[2];

        public VNPProprietaryMsg(Int32 messageID, Int32 argument)
        {
            _abytMessage[0] = (byte)messageID;
            _abytMessage[1] = (byte)argument;
        }

        public static Int32 GetSize()
        {
            return 10;
        }

        public byte[] ToByte()
        {
            return _abytMessage;
        }

        public static UpgradeMessage GetMessageID(byte[] abytMessage)
        {
            return (UpgradeMessage)abytMessage[0];
        }

        public static FirmwareType GetMessage(byte[] abytMessage)
        {
            return (FirmwareType)BitConverter.ToInt32(abytMessage, 2);
        }

        public static FirmwareType GetMessage2(byte[] abytMessage)
        {
            return (FirmwareType)BitConverter.ToInt32(abytMessage, 6);
        }
    }

    // VNPPtzValue : [0..3] speed of the move (or step of the focus)
    public class VNPPtzValue
    {
        private Int32 _value;

        public VNPPtzValue(Int32 value)
        {
            _value = value;
        }

        public static Int32 GetSize()
        {
            return 4;
        }

        public byte[] ToByte()
        {
            return BitConverter.GetBytes(_value);
        }
    }

    // VNPPowerPtzValue : [0..3] x, [4..7] y, [8..11] zoom
    public class VNPPowerPtzValue
    {
        private Int32[] _values;

        public VNPPowerPtzValue(Int32 x, Int32 y, Int32 zoom)
        {
            _values = new Int32[] { x, y, zoom };
        }

        public static Int32 GetSize()
        {
            return 12;
        }

        public byte[] ToByte()
        {
            return VNPAreazoomValue2.ToByte(_values);
        }
    }

    // VNPAreazoomValue : [0..3] x, [4..7] y, [8..11] zoom (the position the area-zoom answers give after mode)
    public class VNPAreazoomValue
    {
        private Int32[] _values;

        public VNPAreazoomValue(Int32 x, Int32 y, Int32 zoom)
        {
            _values = new Int32[] { x, y, zoom };
        }

        public static Int32 GetSize()
        {
            return 12;
        }

        public byte[] ToByte()
        {
            return VNPAreazoomValue2.ToByte(_values);
        }
    }

    // VNPAreazoomValue2 : Int32 left, top, right, bottom of the area on a screen_width x screen_height view of a
    //   src_width x src_height picture
    public class VNPAreazoomValue2
    {
        private Int32[] _values;

        public VNPAreazoomValue2(Int32 left, Int32 top, Int32 right, Int32 bottom,
            Int32 screen_width, Int32 screen_height, Int32 src_width, Int32 src_height)
        {
            _values = new Int32[] { left, top, right, bottom, screen_width, screen_height, src_width, src_height };
        }

        public static Int32 GetSize()
        {
            return 32;
        }

        public byte[] ToByte()
        {
            return ToByte(_values);
        }

        internal static byte[] ToByte(Int32[] values)
        {
            byte[] abytValues = new byte[values.Length * 4];
            Buffer.BlockCopy(values, 0, abytValues, 0, abytValues.Length);
            return abytValues;
        }
    }
}
