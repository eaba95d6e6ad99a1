namespace MediaCodec.MotionCore
{
    internal sealed class MotionVector
    {
        public short dx;
        public short dy;
    }
}
