// The window of the entire-area rules: appearing, disappearing and scene change; the rule is on while any of them is.
using System.Windows;
using System.Windows.Controls;

namespace WebViewer
{
    public partial class EntireAreaWindow : ChildWindow
    {
        public bool _appearing;
        public bool _disappearing;
        public bool _scenechange;
        /// <summary>
        /// No check box shows _isEnabled. It keeps the value passed in until OK recomputes it from
        /// the three rules.
        /// </summary>
        public bool _isEnabled;

        public EntireAreaWindow(bool appearing, bool disappearing, bool scenechange, bool isEnabled)
        {
            InitializeComponent();
            _appearing = appearing;
            _disappearing = disappearing;
            _scenechange = scenechange;
            _isEnabled = isEnabled;
            AppearingCheckBox.IsChecked = appearing;
            DisappearingCheckBox.IsChecked = disappearing;
            SceneChangeCheckBox.IsChecked = scenechange;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Comparing with true maps a null IsChecked to false.
            _appearing = AppearingCheckBox.IsChecked == true;
            _disappearing = DisappearingCheckBox.IsChecked == true;
            _scenechange = SceneChangeCheckBox.IsChecked == true;
            // If only scene change is checked, this gives true. If all three boxes are cleared,
            // the rule is off.
            _isEnabled = _appearing || _disappearing || _scenechange;
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancel leaves all four fields as they were passed in, including _isEnabled.
            this.DialogResult = false;
        }
    }
}
