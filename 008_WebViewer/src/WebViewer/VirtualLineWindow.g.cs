// Generated as Silverlight's build generates it from VirtualLineWindow.xaml.
namespace WebViewer
{
    public partial class VirtualLineWindow : System.Windows.Controls.ChildWindow
    {
        internal System.Windows.Controls.CheckBox RightCheckBox;
        internal System.Windows.Controls.CheckBox LeftCheckBox;
        internal System.Windows.Controls.Button CancelButton;
        internal System.Windows.Controls.Button OKButton;

        private bool _contentLoaded;

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/WebViewer;component/src/WebViewer/VirtualLineWindow.xaml", System.UriKind.Relative));
            this.RightCheckBox = ((System.Windows.Controls.CheckBox)(this.FindName("RightCheckBox")));
            this.LeftCheckBox = ((System.Windows.Controls.CheckBox)(this.FindName("LeftCheckBox")));
            this.CancelButton = ((System.Windows.Controls.Button)(this.FindName("CancelButton")));
            this.OKButton = ((System.Windows.Controls.Button)(this.FindName("OKButton")));
        }
    }
}
