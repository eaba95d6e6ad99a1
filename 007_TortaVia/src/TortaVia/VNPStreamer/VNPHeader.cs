namespace SELRELIA.DRAMEREL.VNPStreamer
{
    // ----------------------------------
    // CmdResDirection
    // ----------------------------------
    public enum CmdResDirection
    {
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
        H264 = 7,
        MPEG4 = 3,
        MJPEG = 2,
        G711_APLAW = 16,
        G711_MULAW = 17,
    }

}
