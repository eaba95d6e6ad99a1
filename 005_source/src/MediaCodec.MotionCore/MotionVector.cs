namespace MediaCodec.MotionCore
{
    /// <summary>
    /// A motion vector in half samples.
    /// </summary>
    internal sealed class MotionVector
    {
        public short dx;
        public short dy;

        public void Reset()
        {
            dx = dy = 0;
        }

        public void Set(int x, int y)
        {
            dx = (short)x;
            dy = (short)y;
        }
    }
}
