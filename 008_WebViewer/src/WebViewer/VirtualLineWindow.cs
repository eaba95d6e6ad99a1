// The window of a virtual line's directions: for now only the members its callers name (issue 8 gives it its behaviour).
using System.Windows.Controls;

namespace WebViewer
{
    public class VirtualLineWindow : ChildWindow
    {
        public bool _vl_rt;
        public bool _vl_lt;

        public VirtualLineWindow(bool rt, bool lt)
        {
            _vl_rt = rt;
            _vl_lt = lt;
        }
    }
}
