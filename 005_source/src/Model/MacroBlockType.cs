namespace Model
{
    /// <summary>
    /// H.263 macroblock types. Inter..IntraQ are the MB type numbers of the MCBPC tables (Tables 7 and 8), so an
    /// MCBPC table is indexed with (int)type * 4 + cbpc; the others are the kinds the coders track besides.
    /// </summary>
    internal enum MacroBlockType
    {
        Inter = 0,
        InterQ = 1,
        Inter4V = 2,
        Intra = 3,
        IntraQ = 4,
        Inter4VQ = 5,
        Stuffing = 6,
        NotCoded = 7,
        Forward = 8,
        Interpolate = 9,
        Invalid = 10
    }
}
