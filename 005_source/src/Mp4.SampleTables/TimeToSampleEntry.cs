namespace Mp4.SampleTables
{
    /// <summary>
    /// One 'stts' run: SampleCount consecutive samples of SampleDelta time units each.
    /// </summary>
    internal sealed class TimeToSampleEntry
    {
        public uint SampleCount;
        public uint SampleDelta;
    }

    /// <summary>
    /// H.264 NAL unit types that NalParser tells apart (nal_unit_type, 5 bits).
    /// </summary>
    internal enum NalUnitType : byte
    {
        NAL_UT_RESERVED = 0,
        NAL_UT_SLICE = 1,
        NAL_UT_IDR_SLICE = 5,
        NAL_UT_SPS = 7,
        NAL_UT_PPS = 8,
        NAL_UT_SPS_EX = 13,
        NAL_UT_AUXILIARY = 19
    }
}
