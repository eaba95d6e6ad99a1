// Stand-in of the Silverlight runtime (System.Windows.Controls): controls and panels that hold their values and
// children; SaveFileDialog saves into the folder the host names.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public class UIElementCollection : Collection<UIElement>
    {
        readonly UIElement _owner;
        internal UIElementCollection(UIElement owner) { _owner = owner; }

        protected override void InsertItem(int index, UIElement item)
        {
            // Takes an element that already has a parent by reassigning it, where Silverlight
            // throws because the element is already another's child.
            item.ParentElement = _owner;
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, UIElement item)
        {
            this[index].ParentElement = null;
            item.ParentElement = _owner;
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].ParentElement = null;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (UIElement e in this) e.ParentElement = null;
            base.ClearItems();
        }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public Panel() { Children = new UIElementCollection(this); }
        public UIElementCollection Children { get; private set; }
        public Brush Background { get; set; }
    }

    public enum GridUnitType { Auto, Pixel, Star }

    public struct GridLength
    {
        public GridLength(double pixels) : this(pixels, GridUnitType.Pixel) { }
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }
        public double Value { get; private set; }
        public GridUnitType GridUnitType { get; private set; }
        public static GridLength Auto { get { return new GridLength(1, GridUnitType.Auto); } }
    }

    public class RowDefinition : DependencyObject
    {
        public GridLength Height { get; set; } = new GridLength(1, GridUnitType.Star);
    }

    public class ColumnDefinition : DependencyObject
    {
        public GridLength Width { get; set; } = new GridLength(1, GridUnitType.Star);
    }

    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty = DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty RowSpanProperty = DependencyProperty.RegisterAttached("RowSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));
        public static readonly DependencyProperty ColumnSpanProperty = DependencyProperty.RegisterAttached("ColumnSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));

        public Collection<RowDefinition> RowDefinitions { get; } = new Collection<RowDefinition>();
        public Collection<ColumnDefinition> ColumnDefinitions { get; } = new Collection<ColumnDefinition>();

        public static int GetRow(UIElement element) { return (int)element.GetValue(RowProperty); }
        public static void SetRow(UIElement element, int value) { element.SetValue(RowProperty, value); }
        public static int GetColumn(UIElement element) { return (int)element.GetValue(ColumnProperty); }
        public static void SetColumn(UIElement element, int value) { element.SetValue(ColumnProperty, value); }
    }

    public class Control : FrameworkElement
    {
        public Brush Background { get; set; }
        public Brush Foreground { get; set; }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
        public Thickness Padding { get; set; }
        public double FontSize { get; set; } = 11;
        public bool IsEnabled { get; set; } = true;
        public bool IsTabStop { get; set; } = true;
        /// <summary>
        /// Always reports success and moves no focus; Silverlight returns false when the control
        /// cannot take focus.
        /// </summary>
        public bool Focus() { return true; }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        object _content;
        public object Content
        {
            get { return _content; }
            set
            {
                UIElement old = _content as UIElement;
                if (old != null) old.ParentElement = null;
                _content = value;
                UIElement e = value as UIElement;
                if (e != null) e.ParentElement = this;
            }
        }
    }

    public class UserControl : Control
    {
        UIElement _content;
        public UIElement Content
        {
            get { return _content; }
            set
            {
                if (_content != null) _content.ParentElement = null;
                _content = value;
                if (value != null) value.ParentElement = this;
            }
        }
    }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;

        // the host's click: what the plug-in did when the button was pressed and released
        internal void RaiseClick()
        {
            if (IsEnabled && Click != null) Click(this, new RoutedEventArgs { OriginalSource = this });
        }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
        public Stretch Stretch { get; set; } = Stretch.Uniform;
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = "";
        public Brush Foreground { get; set; }
        public double FontSize { get; set; } = 11;
        public TextAlignment TextAlignment { get; set; }
    }

    public class SaveFileDialog
    {
        string _path;
        public string Filter { get; set; }
        public string DefaultExt { get; set; }
        public string SafeFileName { get { return _path == null ? "" : Path.GetFileName(_path); } }

        // Answers as a user who picks a new file in the host's save folder.
        public bool? ShowDialog()
        {
            // Filter is ignored and no dialog appears; Silverlight shows one, needs a
            // user-initiated call and gives false when the user cancels. Here the name is the
            // first free savedN with DefaultExt's extension or bin, e.g. saved1.bin, then
            // saved2.bin once that exists.
            string ext = string.IsNullOrEmpty(DefaultExt) ? "bin" : DefaultExt.TrimStart('.');
            Directory.CreateDirectory(Silverlight.HostHooks.SaveFolder);
            int n = 1;
            do
            {
                _path = Path.Combine(Silverlight.HostHooks.SaveFolder, "saved" + n + "." + ext);
                n++;
            } while (File.Exists(_path));
            Silverlight.HostHooks.Print("SaveFileDialog: " + _path);
            return true;
        }

        public Stream OpenFile()
        {
            if (_path == null) throw new InvalidOperationException("no file chosen");
            return new FileStream(_path, FileMode.Create, FileAccess.Write);
        }
    }
}
