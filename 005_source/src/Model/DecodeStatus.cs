namespace Model
{
    /// <summary>
    /// What coding one picture came to.
    /// </summary>
    internal enum DecodeStatus
    {
        /// <summary>
        /// Zero is success, negatives are errors, positives are non-error outcomes.
        /// </summary>
        H263_STS_NOERR = 0,
        H263_STS_ERR_PARAM = -1,
        H263_STS_ERR_NOTINIT = -2,
        H263_STS_NODATA = -3,
        H263_STS_ERR_BUFOVER = -4,
        H263_STS_SKIPPED_FRAME = 1,
        H263_STS_BUFFERED = 2
    }
}
