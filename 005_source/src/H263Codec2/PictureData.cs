namespace H263Codec2
{
    /// <summary>
    /// A picture handed to or out of the H.263 decoder: whether it could be decoded (error flag 1 if not), its
    /// time stamp (-1 for none), and whether the stream's set-up was taken from it (isInit).
    /// </summary>
    internal sealed class PictureData
    {
        public int isInit;
        private int _errorFlag;
        private long _timestamp = -1;

        public void SetErrorFlag(int flag)
        {
            _errorFlag = flag;
        }

        public int GetErrorFlag()
        {
            return _errorFlag;
        }

        public long GetTimestamp()
        {
            return _timestamp;
        }
    }
}
