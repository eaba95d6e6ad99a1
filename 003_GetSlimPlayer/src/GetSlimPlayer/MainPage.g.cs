// Generated as Silverlight's build generates it from MainPage.xaml.
namespace GetSlimPlayer
{
    public partial class MainPage : System.Windows.Controls.UserControl
    {
        internal System.Windows.Controls.Grid LayoutRoot;
        internal System.Windows.Controls.Image btn_slim_cli;
        internal System.Windows.Controls.Image btn_slim_nor;
        internal System.Windows.Controls.Image btn_slim_dim;

        private bool _contentLoaded;

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/GetSlimPlayer;component/MainPage.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.btn_slim_cli = ((System.Windows.Controls.Image)(this.FindName("btn_slim_cli")));
            this.btn_slim_nor = ((System.Windows.Controls.Image)(this.FindName("btn_slim_nor")));
            this.btn_slim_dim = ((System.Windows.Controls.Image)(this.FindName("btn_slim_dim")));
        }
    }
}
