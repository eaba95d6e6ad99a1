// Generated as Silverlight's build generates it from App.xaml.
namespace SDBackup
{
    public partial class App : System.Windows.Application
    {
        private bool _contentLoaded;

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/SDBackup;component/App.xaml", System.UriKind.Relative));
        }
    }
}
