// The window of a defined area's rules: for now only the members its callers name (issue 8 gives it its behaviour).
using System.Windows.Controls;

namespace WebViewer
{
    public class DefAreaWindow : ChildWindow
    {
        public bool _entering;
        public bool _exiting;
        public bool _appearing;

        public DefAreaWindow(bool entering, bool exiting, bool appearing)
        {
            _entering = entering;
            _exiting = exiting;
            _appearing = appearing;
        }
    }
}
