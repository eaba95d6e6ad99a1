// Generated as Silverlight's build generates it from MainPage.xaml.
namespace TimeScheduleTable
{
    public partial class MainPage : System.Windows.Controls.UserControl
    {
        internal System.Windows.Controls.Grid LayoutRoot;
        internal System.Windows.Shapes.Rectangle gridrect;
        internal System.Windows.Controls.Grid grid1;
        internal System.Windows.Controls.Button ClearBtn;

        private bool _contentLoaded;

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/TimeScheduleTable;component/MainPage.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.gridrect = ((System.Windows.Shapes.Rectangle)(this.FindName("gridrect")));
            this.grid1 = ((System.Windows.Controls.Grid)(this.FindName("grid1")));
            this.ClearBtn = ((System.Windows.Controls.Button)(this.FindName("ClearBtn")));
        }
    }
}
