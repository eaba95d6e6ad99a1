// Stand-in of the Silverlight runtime (System.Windows.Controls): the canvas, the item controls and the child window
// that hold their values and children. A list box selects the item a press lands on.
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Markup;

namespace System.Windows.Controls
{
    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = DependencyProperty.RegisterAttached("Left", typeof(double), typeof(Canvas), null);
        public static readonly DependencyProperty TopProperty = DependencyProperty.RegisterAttached("Top", typeof(double), typeof(Canvas), null);

        public static double GetLeft(UIElement element) { return (double)element.GetValue(LeftProperty); }
        public static void SetLeft(UIElement element, double length) { element.SetValue(LeftProperty, length); }
        public static double GetTop(UIElement element) { return (double)element.GetValue(TopProperty); }
        public static void SetTop(UIElement element, double length) { element.SetValue(TopProperty, length); }
    }

    public sealed class ItemCollection : Collection<object>
    {
        readonly UIElement _owner;
        internal ItemCollection(UIElement owner) { _owner = owner; }

        protected override void InsertItem(int index, object item)
        {
            UIElement e = item as UIElement;
            if (e != null) e.ParentElement = _owner;
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            UIElement e = this[index] as UIElement;
            if (e != null) e.ParentElement = null;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (object item in this) if (item is UIElement) ((UIElement)item).ParentElement = null;
            base.ClearItems();
        }
    }

    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        public ItemsControl() { Items = new ItemCollection(this); }
        public ItemCollection Items { get; private set; }
    }

    public class Selector : ItemsControl
    {
        int _selectedIndex = -1;

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                if (value >= Items.Count) throw new ArgumentOutOfRangeException("value");
                _selectedIndex = value;
            }
        }

        public object SelectedItem
        {
            get { return _selectedIndex >= 0 && _selectedIndex < Items.Count ? Items[_selectedIndex] : null; }
            set { _selectedIndex = Items.IndexOf(value); }
        }
    }

    public class ListBox : Selector
    {
        public ListBox()
        {
            MouseLeftButtonDown += (s, e) =>
            {
                // Walks up from the pressed element to the list box; only an item that is itself
                // an element in Items can be picked, whereas Silverlight wraps plain data items in
                // containers that take the press too.
                for (UIElement u = e.OriginalSource as UIElement; u != null && u != this; u = u.ParentElement as UIElement)
                    if (Items.Contains(u)) SelectedItem = u;
            };
        }
    }

    public class ListBoxItem : ContentControl { }

    /// <summary>
    /// Takes no clicks in this stub: unlike Silverlight, a press neither opens a drop-down nor
    /// selects an item, so only code sets the selection.
    /// </summary>
    public class ComboBox : Selector { }

    // shown over the plug-in (the host finds its named elements) until it is closed; setting DialogResult closes it
    public class ChildWindow : ContentControl
    {
        bool? _dialogResult;

        public string Title { get; set; }
        public bool? DialogResult
        {
            get { return _dialogResult; }
            set
            {
                _dialogResult = value;
                Close();
            }
        }
        public event EventHandler Closed;

        public void Show()
        {
            Silverlight.HostHooks.Windows.Add(this);
            Silverlight.HostHooks.Print("ChildWindow: " + GetType().Name + " shown");
        }

        public void Close()
        {
            if (!Silverlight.HostHooks.Windows.Remove(this)) return;
            Silverlight.HostHooks.Print("ChildWindow: " + GetType().Name + " closed");
            if (Closed != null) Closed(this, EventArgs.Empty);
        }
    }
}
