/*
 * A box with no fields of its own, built with the trak type.
 */
using Containers;

namespace App.Boxes
{
    internal sealed class TrakBox : Box
    {
        public TrakBox()
            : base(BoxTypes.trak)
        {
        }
    }
}
