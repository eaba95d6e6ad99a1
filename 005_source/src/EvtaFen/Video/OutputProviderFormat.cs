/*
 * Three output pixel formats: planar YV12 and packed 24- or 32-bit RGB.
 */
namespace EvtaFen.Video
{
    public enum OutputProviderFormat
    {
        YV12,
        RGB24,
        RGB32
    }
}
