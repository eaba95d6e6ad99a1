/*
 * Declares the PageMode enum. Its members take values from zero upward in the order listed, so
 * NONE is the default value.
 */
namespace WebViewer
{
    public enum PageMode
    {
        NONE,
        Live,
        Playback,
        PrivacyZone,
        BackLightCompensation,
        IVRule,
        MaskPolygon,
        VAMaskRect,
        PTZ,
        ImageArea,
        ROIArea,
        Privacy7000,
        IVandMDRule,
    }
}
