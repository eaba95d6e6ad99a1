// The window of the entire-area rules: for now only the members its callers name (issue 8 gives it its behaviour).
using System.Windows.Controls;

namespace WebViewer
{
    public class EntireAreaWindow : ChildWindow
    {
        public bool _appearing;
        public bool _disappearing;
        public bool _scenechange;
        public bool _isEnabled;

        public EntireAreaWindow(bool appearing, bool disappearing, bool scenechange, bool isEnabled)
        {
            _appearing = appearing;
            _disappearing = disappearing;
            _scenechange = scenechange;
            _isEnabled = isEnabled;
        }
    }
}
