namespace EvtaFen.Video.H264
{
    /// <summary>
    /// profile_idc of a sequence parameter set (ISO/IEC 14496-10 Annex A).
    /// </summary>
    public enum H264Profile
    {
        Baseline = 66,
        Main = 77,
        Extended = 88,
        High = 100,
        High10 = 110,
        High422 = 122,
        High444 = 144
    }

    /// <summary>
    /// Picture size, cropping, profile and level read from a sequence parameter set by H264ParameterSet.GetMetrics().
    /// </summary>
    public class H264Metrics
    {
        public int Crop_Left;
        public int Crop_Right;
        public int Crop_Top;
        public int Crop_Bottom;
        public int PixelWidth;
        public int PixelHeight;
        public int Level;
        public H264Profile Profile;
    }
}
