// Stand-in of the Silverlight runtime (System.Windows.Controls): the check box, which a click (left press and
// release) checks or clears, and the text box, whose text the host types in.
namespace System.Windows.Controls
{
    public class CheckBox : ContentControl
    {
        public CheckBox()
        {
            MouseLeftButtonUp += (s, e) => { if (IsEnabled) IsChecked = IsChecked != true; };
        }

        public bool? IsChecked { get; set; } = false;
    }

    public class TextBox : Control
    {
        public string Text { get; set; } = "";
    }
}
