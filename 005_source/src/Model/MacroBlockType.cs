namespace Model
{
    internal enum MacroBlockType
    {
    }
}
