// Generated as Silverlight's build generates it from DefAreaWindow.xaml.
namespace WebViewer
{
    public partial class DefAreaWindow : System.Windows.Controls.ChildWindow
    {
        internal System.Windows.Controls.CheckBox EnteringCheckBox;
        internal System.Windows.Controls.CheckBox ExitingCheckBox;
        internal System.Windows.Controls.CheckBox AppearingCheckBox;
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/WebViewer;component/src/WebViewer/DefAreaWindow.xaml", System.UriKind.Relative));
            this.EnteringCheckBox = ((System.Windows.Controls.CheckBox)(this.FindName("EnteringCheckBox")));
            this.ExitingCheckBox = ((System.Windows.Controls.CheckBox)(this.FindName("ExitingCheckBox")));
            this.AppearingCheckBox = ((System.Windows.Controls.CheckBox)(this.FindName("AppearingCheckBox")));
            this.CancelButton = ((System.Windows.Controls.Button)(this.FindName("CancelButton")));
            this.OKButton = ((System.Windows.Controls.Button)(this.FindName("OKButton")));
        }
    }
}
