// Generated as Silverlight's build generates it from MaskPolygonWindow.xaml.
namespace WebViewer
{
    public partial class MaskPolygonWindow : System.Windows.Controls.ChildWindow
    {
        internal System.Windows.Controls.TextBlock MessageText;
        internal System.Windows.Controls.TextBox NameTextBox;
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/WebViewer;component/src/WebViewer/MaskPolygonWindow.xaml", System.UriKind.Relative));
            this.MessageText = ((System.Windows.Controls.TextBlock)(this.FindName("MessageText")));
            this.NameTextBox = ((System.Windows.Controls.TextBox)(this.FindName("NameTextBox")));
            this.CancelButton = ((System.Windows.Controls.Button)(this.FindName("CancelButton")));
            this.OKButton = ((System.Windows.Controls.Button)(this.FindName("OKButton")));
        }
    }
}
