// The window of a defined area's rules: which of entering, exiting and appearing the area raises an event for.
using System.Windows;
using System.Windows.Controls;

namespace WebViewer
{
    public partial class DefAreaWindow : ChildWindow
    {
        /// <summary>
        /// These fields hold the flags given to the constructor. OK replaces them with the
        /// check-box states, and Cancel leaves them as they were given.
        /// </summary>
        public bool _entering;
        public bool _exiting;
        public bool _appearing;

        public DefAreaWindow(bool entering, bool exiting, bool appearing)
        {
            InitializeComponent();
            _entering = entering;
            _exiting = exiting;
            _appearing = appearing;
            EnteringCheckBox.IsChecked = entering;
            ExitingCheckBox.IsChecked = exiting;
            AppearingCheckBox.IsChecked = appearing;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Comparing with true turns a null (indeterminate) IsChecked into false.
            _entering = EnteringCheckBox.IsChecked == true;
            _exiting = ExitingCheckBox.IsChecked == true;
            _appearing = AppearingCheckBox.IsChecked == true;
            // Setting DialogResult closes the ChildWindow, and the caller then reads the fields.
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
