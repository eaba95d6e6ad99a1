// Generated as Silverlight's build generates it from EntireAreaWindow.xaml.
namespace WebViewer
{
    public partial class EntireAreaWindow : System.Windows.Controls.ChildWindow
    {
        internal System.Windows.Controls.CheckBox AppearingCheckBox;
        internal System.Windows.Controls.CheckBox DisappearingCheckBox;
        internal System.Windows.Controls.CheckBox SceneChangeCheckBox;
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/WebViewer;component/src/WebViewer/EntireAreaWindow.xaml", System.UriKind.Relative));
            this.AppearingCheckBox = ((System.Windows.Controls.CheckBox)(this.FindName("AppearingCheckBox")));
            this.DisappearingCheckBox = ((System.Windows.Controls.CheckBox)(this.FindName("DisappearingCheckBox")));
            this.SceneChangeCheckBox = ((System.Windows.Controls.CheckBox)(this.FindName("SceneChangeCheckBox")));
            this.CancelButton = ((System.Windows.Controls.Button)(this.FindName("CancelButton")));
            this.OKButton = ((System.Windows.Controls.Button)(this.FindName("OKButton")));
        }
    }
}
