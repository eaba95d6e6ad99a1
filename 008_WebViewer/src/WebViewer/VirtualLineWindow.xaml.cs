// The window of a virtual line's directions: whether crossing it to the right, to the left (or both) raises an event.
using System.Windows;
using System.Windows.Controls;

namespace WebViewer
{
    public partial class VirtualLineWindow : ChildWindow
    {
        public bool _vl_rt;
        public bool _vl_lt;

        public VirtualLineWindow(bool rt, bool lt)
        {
            InitializeComponent();
            _vl_rt = rt;
            _vl_lt = lt;
            RightCheckBox.IsChecked = rt;
            LeftCheckBox.IsChecked = lt;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            _vl_rt = RightCheckBox.IsChecked == true;
            _vl_lt = LeftCheckBox.IsChecked == true;
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
