namespace Model
{
    /// <summary>
    /// The rectangle, in samples relative to the picture, that motion vectors may point into.
    /// </summary>
    internal sealed class BlockBounds
    {
        public int x;
        public int y;
        public int width;
        public int height;
    }
}
