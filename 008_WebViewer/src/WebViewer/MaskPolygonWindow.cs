// The window that names a mask: for now only the members its callers name (issue 8 gives it its behaviour).
using System.Windows.Controls;

namespace WebViewer
{
    public class MaskPolygonWindow : ChildWindow
    {
        public MaskPolygonWindow(bool isModifying, int id)
        {
        }
    }
}
