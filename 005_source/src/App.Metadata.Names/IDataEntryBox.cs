using App.Boxes;

namespace App.Metadata.Names
{
    /// <summary>
    /// A data reference entry ('url ' or 'urn ') of the dref box.
    /// </summary>
    internal abstract class IDataEntryBox : FullBox
    {
        /// <summary>
        /// Passes type, version and flags to FullBox unchanged.
        /// </summary>
        public IDataEntryBox(BoxTypes type, byte version, uint flags)
            : base(type, version, flags)
        {
        }
    }
}
