namespace Model
{
    internal enum PictureType
    {
    }
}
