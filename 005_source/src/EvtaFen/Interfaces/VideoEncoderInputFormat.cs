namespace EvtaFen.Interfaces
{
    /// <summary>
    /// Layout of the frames an encoder is given (H263Encoder.inputFormat; the H.263 encoder takes planar YV12).
    /// </summary>
    public enum VideoEncoderInputFormat
    {
        /// <summary>
        /// Planar 4:2:0: full Y plane, then V and U at quarter size each; 176x144 takes 38016
        /// bytes.
        /// </summary>
        YV12
    }
}
