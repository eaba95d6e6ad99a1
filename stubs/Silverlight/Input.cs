// Stand-in of the Silverlight runtime (System.Windows.Input): mouse event data the host raises on elements.
namespace System.Windows.Input
{
    public class MouseEventArgs : RoutedEventArgs
    {
        public MouseEventArgs() { }
        public MouseEventArgs(Point position) { Position = position; }

        // where the host put the mouse, relative to the element it pressed, moved or released on (Origin)
        internal Point Position { get; set; }
        internal UIElement Origin { get; set; }

        // the position relative to another element: elements on a canvas stand at their Canvas.Left and Top
        public Point GetPosition(UIElement relativeTo)
        {
            Point from = Offset(Origin), to = Offset(relativeTo);
            return new Point(Position.X + from.X - to.X, Position.Y + from.Y - to.Y);
        }

        static Point Offset(UIElement element)
        {
            Point offset = new Point();
            for (UIElement e = element; e != null; e = e.ParentElement as UIElement)
            {
                offset.X += (double)e.GetValue(System.Windows.Controls.Canvas.LeftProperty);
                offset.Y += (double)e.GetValue(System.Windows.Controls.Canvas.TopProperty);
            }
            return offset;
        }
    }

    public class MouseButtonEventArgs : MouseEventArgs
    {
        public MouseButtonEventArgs() { }
        public MouseButtonEventArgs(Point position) : base(position) { }
        public bool Handled { get; set; }
    }

    public class MouseWheelEventArgs : MouseEventArgs
    {
        public MouseWheelEventArgs() { }
        public MouseWheelEventArgs(Point position, int delta) : base(position) { Delta = delta; }
        public int Delta { get; private set; }
        public bool Handled { get; set; }
    }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
    public delegate void MouseWheelEventHandler(object sender, MouseWheelEventArgs e);

    public sealed class Cursor
    {
        internal Cursor(string name) { Name = name; }
        internal string Name { get; private set; }
        public override string ToString() { return Name; }
    }

    public static class Cursors
    {
        public static readonly Cursor Arrow = new Cursor("Arrow");
        public static readonly Cursor Hand = new Cursor("Hand");
        public static readonly Cursor None = new Cursor("None");
    }
}
