// Generated as Silverlight's build generates it from MainPage.xaml.
namespace SDBackup
{
    public partial class MainPage : System.Windows.Controls.UserControl
    {
        internal System.Windows.Controls.Grid LayoutRoot;
        internal System.Windows.Controls.Image SDBackupClick;
        internal System.Windows.Controls.Image SDBackupNormal;
        internal System.Windows.Controls.Image SDBackupDim;

        private bool _contentLoaded;

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/SDBackup;component/MainPage.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.SDBackupClick = ((System.Windows.Controls.Image)(this.FindName("SDBackupClick")));
            this.SDBackupNormal = ((System.Windows.Controls.Image)(this.FindName("SDBackupNormal")));
            this.SDBackupDim = ((System.Windows.Controls.Image)(this.FindName("SDBackupDim")));
        }
    }
}
