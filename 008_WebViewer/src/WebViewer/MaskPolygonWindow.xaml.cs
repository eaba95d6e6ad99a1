// The window of a mask (a privacy polygon or a VA/privacy rectangle): the name of a new one, or the removal of one
// already on the camera (isModifying). The page acts on OK (DialogResult true) when the window closes.
using System.Windows;
using System.Windows.Controls;

namespace WebViewer
{
    public partial class MaskPolygonWindow : ChildWindow
    {
        public string _name = "";

        public MaskPolygonWindow(bool isModifying, int id)
        {
            InitializeComponent();
            if (isModifying)
            {
                MessageText.Text = "Remove mask " + id + "?";
                NameTextBox.Visibility = Visibility.Collapsed;
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            _name = NameTextBox.Text;
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
