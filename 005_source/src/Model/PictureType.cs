namespace Model
{
    /// <summary>
    /// H.263 picture coding types: I..EpPicture are the picture type codes of MPPTYPE (5.1.4.3).
    /// </summary>
    internal enum PictureType
    {
        IPicture = 0,
        PPicture = 1,
        IPbPicture = 2,
        BPicture = 3,
        EiPicture = 4,
        EpPicture = 5,
        PbPicture = 6,
        PUnReferencedPicture = 7
    }
}
