/*
 * Declares the numeric codes of a device streaming protocol: event kinds, response and error
 * codes, command identifiers, media and request modes, playback, PTZ, preset, scan and pattern
 * commands, analytics rules, frame kinds and upgrade messages. There is no logic here, only
 * constants. Explicit values fix gaps and offsets in each numbering; unassigned members count up
 * by one from the member before them.
 */
namespace SELRELIA.DRAMEREL.VNPStreamer
{
    public enum EventType
    {
        /// <summary>
        /// 0xFFFF is 65535, far above every other event code, so it cannot collide with a real
        /// event.
        /// </summary>
        EVENT_NONE = unchecked(0xFFFF),
        EVENT_MOTION = 0,
        /// <summary>
        /// Implicit values run from here: EVENT_VIDEO_LOSS is 1 and EVENT_PTZ_CHANGE is 5.
        /// </summary>
        EVENT_VIDEO_LOSS,
        EVENT_ALARM,
        EVENT_CODEC_CHANGE,
        EVENT_VIDEO_LOSS_END,
        EVENT_PTZ_CHANGE,
        EVENT_FAN_BROKEN = 7,
        /// <summary>
        /// Each end code is its start code plus 256, so 256 + 7 gives 263.
        /// </summary>
        EVENT_FAN_BROKEN_END = 256 * 1 + EVENT_FAN_BROKEN,
        EVENT_ALARM_OUT = 11,
        EVENT_ALARM_OUT_END = 256 * 1 + EVENT_ALARM_OUT,
        EVENT_IV_OCCUR = 16,
        EVENT_CODEC_ADDED = 19,
        EVENT_CODEC_REMOVED = 20,
        MOTION_DETECTION_START = 21,
        /// <summary>
        /// 256 + 21 gives 277, which stays clear of the plain values 22 to 25 that follow.
        /// </summary>
        MOTION_DETECTION_END = 256 * 1 + MOTION_DETECTION_START,
        IV_RULEEVENT_START = 22,
        IV_RULEEVENT_HEARTBEAT,
        DEVICE_DISCONNECTED,
        DEVICE_CONNECTED,
    }

    public enum ResponseCode
    {
        RES_NOERR = 0,
        RES_INVALID_PACKET_LENGTH = 0x1001,
        /// <summary>
        /// Counting up from 0x1001, RES_INTERNAL_SERVER_ERROR lands on 0x100D.
        /// </summary>
        RES_INVALID_CRC_HEADER,
        RES_INVALID_CRC_DATA,
        RES_INVALID_FORMAT,
        RES_INVALID_COMMAND,
        RES_VERSION_NOT_SUPPORTED,
        RES_CONTINUE,
        RES_BAD_REQUEST,
        RES_UNAUTHORIZED,
        RES_NOT_ALLOWED,
        RES_RESPONSE_TIMEOUT,
        RES_INVALID_RANGE,
        RES_INTERNAL_SERVER_ERROR,
        /// <summary>
        /// 0x100E + 1 is 0x100F, so 0x100E is left unassigned.
        /// </summary>
        RES_SERVICE_UNAVAILABLE = 0x100E + 1,
        /// <summary>
        /// Login errors run from 0x1101 to 0x1105; the media errors that follow are 0x1151 and
        /// 0x1152.
        /// </summary>
        RES_LOGIN_INVAILID_ID = 0x1100 + 1,
        RES_LOGIN_INVAILID_PASSWORD,
        RES_LOGIN_USER_FULL,
        RES_LOGIN_USER_CONFLICT,
        RES_LOGIN_NEW_SESSION,
        RES_UNSUPPORTED_MEDIA_TYPE = 0x1150 + 1,
        RES_NOT_ENOUGH_BANDWIDTH,
        RES_UNKNWON = 0x1200 + 1,
        RES_REQUEST_VLOSS,
    }
    public enum CommandID
    {
        CMD_LOGIN = 1,
        CMD_LOGOUT,
        CMD_GET_OBJECT_LIST = 4,
        CMD_DATA_SEARCH = 6,
        CMD_MEDIA_INFO,
        CMD_MEDIA_REQUEST,
        CMD_SEARCH_CONTROL = 10,
        CMD_DEVICE_EVENT,
        CMD_CAMERA_OSDMENU,
        CMD_PTZ,
        CMD_PTZ_PWR,
        CMD_PRESET,
        CMD_AUTOPAN,
        CMD_SCAN,
        CMD_PATTERN,
        CMD_OSD_TEXT = 21,
        CMD_OSD_IMAGE,
        CMD_HTTP_DOWNLOAD,
        /// <summary>
        /// This is listed before CMD_TALK, yet numerically it comes after CMD_TALK (33) and
        /// CMD_ALARM_RESET (34).
        /// </summary>
        CMD_GET_OBJECT_INFO = 35,
        CMD_TALK = 33,
        CMD_ALARM_RESET,
        CMD_HEARTBEAT = 40,
        CMD_DOWNLOAD_DATA,
        CMD_DEVICE_INFO,
        CMD_GET_OBJECTLIST_ADV,
        CMD_VIDEO_INFO,
        CMD_MOTION_RESET,
        CMD_PTZ_MOVE = 46,
        CMD_PAIR_CONNS = 45,
        CMD_PROPRIETARY_MSG,
        /// <summary>
        /// Codes from 100 up run to CMD_VIDEO_INFO_CHANGED at 106; CMD_AREA_ZOOM then jumps to 109.
        /// </summary>
        CMD_VERSION = 100,
        CMD_AUTHORITY,
        CMD_GET_OBJECT_LIST1,
        CMD_ALARM_OUT,
        CMD_DEVICE_EVENT1,
        CMD_OBJECT_CHANGED,
        CMD_VIDEO_INFO_CHANGED,
        CMD_AREA_ZOOM = 109,
    }
    public enum FirmwareType
    {
        KERNEL = 1, APPLICATION, WEB, ISP
    }

    public enum MediaType
    {
        MEDIA_UNKNOWN = 0,
        /// <summary>
        /// This shares 0 with MEDIA_UNKNOWN, so MEDIA_VIDEO is 1 and MEDIA_AUDIO is 2.
        /// </summary>
        MEDIA_UPGRADE = 0,
        MEDIA_VIDEO,
        MEDIA_AUDIO,
    }
    public enum MediaRequestMode
    {
        NONE = 0,
        /// <summary>
        /// Each mode is a single bit, so modes combine with OR; VIDEO | LISTEN is 3.
        /// </summary>
        VIDEO = (1 << 0),
        LISTEN = (1 << 1),
        TALK = (1 << 2),
        UPGRADE = (1 << 3),
        SEARCH = (1 << 4),
        SEARCH_LISTEN = (1 << 5),
    }

    public enum SearchControlCommandID
    {
        SEARCH_STOP = 0x01,
        SEARCH_PLAY = 0x02,
        SEARCH_BACK_PLAY = 0x03,
        SEARCH_SEEK = 0x04,
        SEARCH_STEP_FORWARD = 0x05,
        SEARCH_STEP_BACKWARD = 0x06,
    }

    public enum PresetCommand
    {
        MOVE = 1,
        ADD = 2,
        DELETE = 3,
        DELETE_ALL = 4,
        GETLIST = 5,
    }

    public enum ScanCommand
    {
        /// <summary>
        /// This starts at 6 and does not overlap PresetCommand's 1 to 5.
        /// </summary>
        START = 6,
        STOP = 7,
    }

    public enum PatternCommand
    {
        START = 6,
        STOP = 7,
    }

    public enum PTZCommand
    {
        UP = 1,
        DOWN = 2,
        LEFT = 3,
        RIGHT = 4,
        UP_LEFT = 5,
        UP_RIGHT = 6,
        DOWN_LEFT = 7,
        DOWN_RIGHT = 8,
        ZOOM_IN = 9,
        ZOOM_OUT = 10,
        STOP = 11,
        FOCUS_NEAR = 12,
        FOCUS_FAR = 13,
    }

    public enum IVRule : int
    {
        /// <summary>
        /// These are separate bits, so rules can be OR-ed; Entering | Exiting gives 0x30.
        /// </summary>
        Passing = 0x00000001,
        Entering = 0x00000010,
        Exiting = 0x00000020,
        Appearing = 0x00000040,
        Disappearing = 0x00000080,
        SceneChanging = 0x00000100,
    }

    public enum FrameType
    {
        /// <summary>
        /// Implicit values run from 0 to 3.
        /// </summary>
        MPEG_UNKNOWN,               /* As escape value*/
        MPEG_IVOP,                  /* Intra frame, mpeg4 only */
        MPEG_PVOP,                  /* Previous frame, mpeg4 only */
        MPEG_BVOP                   /* Previous-Next frame, mpeg4 only */
    }

    public enum UpgradeMessage
    {
        NONE,
        DOWNLOAD_ACK,
        DOWNLOAD_OK,
        DOWNLOAD_FAIL,
        UPGRADE_START,
        UPGRADE_END,
        UPGRADE_OK,
        UPGRADE_SKIP,
        UPGRADE_FAIL,
        /// <summary>
        /// Counting up from NONE at 0, this is 9.
        /// </summary>
        CAMERA_TEMPERATURE,
    }
}
