// Stand-in of the Silverlight runtime (System.Windows): the core element, property, event and application
// members the plug-ins call. Properties hold their values, collections hold children, events can be raised.
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public class DependencyPropertyChangedEventArgs : EventArgs
    {
        public DependencyProperty Property { get; internal set; }
        public object OldValue { get; internal set; }
        public object NewValue { get; internal set; }
    }

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) { DefaultValue = defaultValue; }
        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            PropertyChangedCallback = propertyChangedCallback;
        }
        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback) { PropertyChangedCallback = propertyChangedCallback; }
        public object DefaultValue { get; }
        public PropertyChangedCallback PropertyChangedCallback { get; }
    }

    public class DependencyProperty
    {
        public static readonly object UnsetValue = new object();
        public string Name { get; private set; }
        public Type PropertyType { get; private set; }
        public Type OwnerType { get; private set; }
        internal PropertyMetadata Metadata { get; private set; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return new DependencyProperty { Name = name, PropertyType = propertyType, OwnerType = ownerType, Metadata = typeMetadata };
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return Register(name, propertyType, ownerType, defaultMetadata);
        }

        internal object DefaultValue
        {
            get
            {
                if (Metadata != null && Metadata.DefaultValue != null) return Metadata.DefaultValue;
                return PropertyType.IsValueType ? Activator.CreateInstance(PropertyType) : null;
            }
        }
    }

    public class DependencyObject
    {
        readonly Dictionary<DependencyProperty, object> _values = new Dictionary<DependencyProperty, object>();

        public Dispatcher Dispatcher { get { return Deployment.Current.Dispatcher; } }

        public bool CheckAccess() { return Dispatcher.CheckAccess(); }

        public object GetValue(DependencyProperty dp)
        {
            object value;
            return _values.TryGetValue(dp, out value) ? value : dp.DefaultValue;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            object old = GetValue(dp);
            _values[dp] = value;
            // No type check is made here: a value of any type is stored, where Silverlight throws
            // ArgumentException when the value does not fit PropertyType.
            if (dp.Metadata != null && dp.Metadata.PropertyChangedCallback != null && !Equals(old, value))
                dp.Metadata.PropertyChangedCallback(this, new DependencyPropertyChangedEventArgs { Property = dp, OldValue = old, NewValue = value });
        }

        /// <summary>
        /// Only the local value is dropped and no PropertyChangedCallback runs, although
        /// Silverlight calls it when clearing changes the effective value, for example back to the
        /// default.
        /// </summary>
        public void ClearValue(DependencyProperty dp) { _values.Remove(dp); }

        public object ReadLocalValue(DependencyProperty dp)
        {
            object value;
            return _values.TryGetValue(dp, out value) ? value : DependencyProperty.UnsetValue;
        }
    }

    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum TextAlignment { Center, Left, Right, Justify }

    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
        public override string ToString() { return X.ToString(CultureInfo.InvariantCulture) + "," + Y.ToString(CultureInfo.InvariantCulture); }
        public static bool operator ==(Point a, Point b) { return a.X == b.X && a.Y == b.Y; }
        public static bool operator !=(Point a, Point b) { return !(a == b); }
        public override bool Equals(object o) { return o is Point && (Point)o == this; }
        public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode(); }
    }

    public struct Size
    {
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Rect
    {
        /// <summary>
        /// A negative width or height is stored as given, while Silverlight's Rect throws
        /// ArgumentException for it.
        /// </summary>
        public Rect(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
        public Rect(Point a, Point b)
        {
            X = Math.Min(a.X, b.X); Y = Math.Min(a.Y, b.Y);
            Width = Math.Abs(a.X - b.X); Height = Math.Abs(a.Y - b.Y);
        }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Left { get { return X; } }
        public double Top { get { return Y; } }
        public double Right { get { return X + Width; } }
        public double Bottom { get { return Y + Height; } }
        public bool Contains(Point p) { return p.X >= X && p.X <= X + Width && p.Y >= Y && p.Y <= Y + Height; }
    }

    public struct Thickness
    {
        public Thickness(double uniform) { Left = Top = Right = Bottom = uniform; }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public struct CornerRadius
    {
        public CornerRadius(double uniform) { TopLeft = TopRight = BottomRight = BottomLeft = uniform; }
        public double TopLeft { get; set; }
        public double TopRight { get; set; }
        public double BottomRight { get; set; }
        public double BottomLeft { get; set; }
    }

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class SizeChangedEventArgs : RoutedEventArgs
    {
        public Size NewSize { get; set; }
        public Size PreviousSize { get; set; }
    }

    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    public class UIElement : DependencyObject
    {
        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(UIElement), null);
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), typeof(UIElement), new PropertyMetadata(1.0));

        public Visibility Visibility { get { return (Visibility)GetValue(VisibilityProperty); } set { SetValue(VisibilityProperty, value); } }
        public double Opacity { get { return (double)GetValue(OpacityProperty); } set { SetValue(OpacityProperty, value); } }
        public bool IsHitTestVisible { get; set; } = true;
        public Transform RenderTransform { get; set; }

        // the element that holds this one (the logical parent in the stand-in's tree)
        internal DependencyObject ParentElement { get; set; }

        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event MouseButtonEventHandler MouseRightButtonDown;
        public event MouseButtonEventHandler MouseRightButtonUp;
        public event MouseEventHandler MouseMove;
        public event MouseEventHandler MouseEnter;
        public event MouseEventHandler MouseLeave;
        public event MouseWheelEventHandler MouseWheel;

        /// <summary>
        /// CaptureMouse always reports success and captures nothing, and ReleaseMouseCapture and
        /// UpdateLayout do nothing; in Silverlight CaptureMouse can fail and return false.
        /// </summary>
        public bool CaptureMouse() { return true; }
        public void ReleaseMouseCapture() { }
        public void UpdateLayout() { }

        // Raises a routed mouse event here and on every element that holds this one, until one handles it.
        internal void RaiseMouse(string name, MouseEventArgs e)
        {
            for (DependencyObject d = this; d != null; d = (d as UIElement) != null ? ((UIElement)d).ParentElement : null)
            {
                UIElement u = d as UIElement;
                if (u == null) break;
                u.RaiseOwn(name, e);
                if (name == "MouseEnter" || name == "MouseLeave") break;
                MouseButtonEventArgs b = e as MouseButtonEventArgs;
                if (b != null && b.Handled) break;
                MouseWheelEventArgs w = e as MouseWheelEventArgs;
                if (w != null && w.Handled) break;
            }
        }

        internal void RaiseOwn(string name, MouseEventArgs e)
        {
            switch (name)
            {
                case "MouseLeftButtonDown": if (MouseLeftButtonDown != null) MouseLeftButtonDown(this, (MouseButtonEventArgs)e); break;
                case "MouseLeftButtonUp": if (MouseLeftButtonUp != null) MouseLeftButtonUp(this, (MouseButtonEventArgs)e); break;
                case "MouseRightButtonDown": if (MouseRightButtonDown != null) MouseRightButtonDown(this, (MouseButtonEventArgs)e); break;
                case "MouseRightButtonUp": if (MouseRightButtonUp != null) MouseRightButtonUp(this, (MouseButtonEventArgs)e); break;
                case "MouseMove": if (MouseMove != null) MouseMove(this, e); break;
                case "MouseEnter": if (MouseEnter != null) MouseEnter(this, e); break;
                case "MouseLeave": if (MouseLeave != null) MouseLeave(this, e); break;
                case "MouseWheel": if (MouseWheel != null) MouseWheel(this, (MouseWheelEventArgs)e); break;
            }
        }
    }

    public class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty MarginProperty = DependencyProperty.Register("Margin", typeof(Thickness), typeof(FrameworkElement), null);

        Dictionary<string, object> _names;

        public string Name { get; set; }
        public double Width { get { return (double)GetValue(WidthProperty); } set { SetValue(WidthProperty, value); } }
        public double Height { get { return (double)GetValue(HeightProperty); } set { SetValue(HeightProperty, value); } }
        /// <summary>
        /// With no layout pass these give the set Width or Height, or 0 when it is unset (NaN); in
        /// Silverlight they come from layout, so a stretched element with no Width still has a
        /// size.
        /// </summary>
        public double ActualWidth { get { return double.IsNaN(Width) ? 0 : Width; } }
        public double ActualHeight { get { return double.IsNaN(Height) ? 0 : Height; } }
        public double MinWidth { get; set; }
        public double MinHeight { get; set; }
        public double MaxWidth { get; set; } = double.PositiveInfinity;
        public double MaxHeight { get; set; } = double.PositiveInfinity;
        public Thickness Margin { get { return (Thickness)GetValue(MarginProperty); } set { SetValue(MarginProperty, value); } }
        public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Stretch;
        public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Stretch;
        public object Tag { get; set; }
        public object DataContext { get; set; }
        public Cursor Cursor { get; set; }
        public Style Style { get; set; }
        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();
        public DependencyObject Parent { get { return ParentElement; } }

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;
        public event SizeChangedEventHandler SizeChanged;

        internal void RaiseLoaded() { if (Loaded != null) Loaded(this, new RoutedEventArgs { OriginalSource = this }); }
        internal void RaiseUnloaded() { if (Unloaded != null) Unloaded(this, new RoutedEventArgs { OriginalSource = this }); }

        // LoadComponent registers the names of a XAML file in the scope of its root element.
        internal void RegisterName(string name, object element)
        {
            if (_names == null) _names = new Dictionary<string, object>();
            _names[name] = element;
        }

        public object FindName(string name)
        {
            // Unlike Silverlight, which looks only in the name scope, this falls back to searching
            // the whole subtree below this element by Name, so an element that no XAML file
            // registered is still found.
            for (UIElement e = this; e != null; e = e.ParentElement as UIElement)
            {
                FrameworkElement f = e as FrameworkElement;
                object found;
                if (f != null && f._names != null && f._names.TryGetValue(name, out found)) return found;
            }
            return VisualTree.Find(this, name);
        }
    }

    public class Style
    {
        public Style() { }
        public Style(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; set; }
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get { object v; return TryGetValue(key, out v) ? v : null; }
            set { base[key] = value; }
        }
        public bool Contains(object key) { return ContainsKey(key); }
    }

    // Walks the stand-in's element tree (panels' children, content, items).
    public static class VisualTree
    {
        public static IEnumerable<object> Children(object element)
        {
            Panel p = element as Panel;
            if (p != null) foreach (UIElement c in p.Children) yield return c;
            ContentControl cc = element as ContentControl;
            if (cc != null && cc.Content != null) yield return cc.Content;
            UserControl uc = element as UserControl;
            if (uc != null && uc.Content != null) yield return uc.Content;
            ItemsControl ic = element as ItemsControl;
            if (ic != null) foreach (object i in ic.Items) if (i is UIElement) yield return i;
        }

        public static object Find(object root, string name)
        {
            FrameworkElement f = root as FrameworkElement;
            if (f != null && f.Name == name) return f;
            foreach (object c in Children(root))
            {
                object found = Find(c, name);
                if (found != null) return found;
            }
            return null;
        }
    }

    public class StartupEventArgs : EventArgs
    {
        internal StartupEventArgs(IDictionary<string, string> initParams) { InitParams = initParams; }
        public IDictionary<string, string> InitParams { get; private set; }
    }

    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled) { ExceptionObject = ex; Handled = handled; }
        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class Content
    {
        bool _isFullScreen;
        /// <summary>
        /// Fixed at 1024 by 768 and settable here; in Silverlight these are read-only and give the
        /// plug-in's current size.
        /// </summary>
        public double ActualWidth { get; set; } = 1024;
        public double ActualHeight { get; set; } = 768;
        public bool IsFullScreen
        {
            get { return _isFullScreen; }
            // Any change is applied, printed and announced here, while Silverlight ignores a
            // switch to full screen that is not made from a user-initiated event such as a click.
            set
            {
                if (_isFullScreen == value) return;
                _isFullScreen = value;
                Silverlight.HostHooks.Print("FullScreen: " + value);
                if (FullScreenChanged != null) FullScreenChanged(this, EventArgs.Empty);
            }
        }
        public event EventHandler FullScreenChanged;
        public event EventHandler Resized;
    }

    public class SilverlightHost
    {
        internal SilverlightHost(IDictionary<string, string> initParams, Uri source)
        {
            InitParams = initParams;
            Source = source;
            Content = new Content();
        }
        public IDictionary<string, string> InitParams { get; private set; }
        public Uri Source { get; private set; }
        public Content Content { get; private set; }
    }

    public class Application
    {
        public Application()
        {
            Current = this;
            Resources = new ResourceDictionary();
        }

        public static Application Current { get; private set; }
        public SilverlightHost Host { get; internal set; }
        public UIElement RootVisual { get; set; }
        public ResourceDictionary Resources { get; set; }

        public event StartupEventHandler Startup;
        public event EventHandler Exit;
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            Silverlight.XamlLoader.Load(component, resourceLocator);
        }

        internal void RaiseStartup(StartupEventArgs e) { if (Startup != null) Startup(this, e); }
        internal void RaiseExit() { if (Exit != null) Exit(this, EventArgs.Empty); }

        internal bool RaiseUnhandledException(Exception ex)
        {
            ApplicationUnhandledExceptionEventArgs e = new ApplicationUnhandledExceptionEventArgs(ex, false);
            if (UnhandledException != null) UnhandledException(this, e);
            return e.Handled;
        }
    }

    public class Deployment : DependencyObject
    {
        static Deployment _current = new Deployment(new Dispatcher());
        readonly Dispatcher _dispatcher;

        internal Deployment(Dispatcher dispatcher) { _dispatcher = dispatcher; }
        public static Deployment Current { get { return _current; } internal set { _current = value; } }
        public new Dispatcher Dispatcher { get { return _dispatcher; } }
    }

    public enum MessageBoxButton { OK, OKCancel }
    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }

    /// <summary>
    /// Nothing is shown and OK is always returned, so with OKCancel the caller never gets Cancel;
    /// Silverlight shows a modal box and returns the user's choice.
    /// </summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            Silverlight.HostHooks.Print("MessageBox: " + messageBoxText);
            return MessageBoxResult.OK;
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Silverlight.HostHooks.Print("MessageBox: " + caption + ": " + messageBoxText);
            return MessageBoxResult.OK;
        }
    }
}

namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; private set; }
    }
}
