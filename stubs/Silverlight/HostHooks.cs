// Stand-in of the Silverlight runtime: the doorway the host program (stubs/Host) uses in place of the browser. It
// starts a plug-in the way the Silverlight plug-in did, runs the page's calls on the UI thread, raises mouse input on
// elements and receives what the plug-in does to the page.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Silverlight
{
    public static class HostHooks
    {
        static readonly object _printLock = new object();

        // what the plug-in does to the page, one line at a time
        public static Action<string> Output = Console.WriteLine;
        public static Uri DocumentUri = new Uri("http://127.0.0.1/");
        public static string SaveFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "plugin-saves");
        public static readonly Dictionary<string, object> ScriptableObjects = new Dictionary<string, object>();
        public static readonly Dictionary<string, HtmlElement> PageElements = new Dictionary<string, HtmlElement>();
        // the page's script functions the plug-in may call (HtmlPage.Window.Invoke)
        public static readonly Dictionary<string, Func<object[], object>> PageFunctions = new Dictionary<string, Func<object[], object>>();
        // the child windows shown over the plug-in and not closed yet, the last on top
        public static readonly List<ChildWindow> Windows = new List<ChildWindow>();

        public static void Print(string line)
        {
            lock (_printLock) Output(line);
        }

        internal static object InvokePageFunction(string name, object[] args)
        {
            Print("Invoke: " + name + "(" + string.Join(", ", (args ?? new object[0]).Select(a => Convert.ToString(a))) + ")");
            Func<object[], object> f;
            return PageFunctions.TryGetValue(name, out f) ? f(args) : null;
        }

        // Starts the plug-in of the given assembly: App, Startup with the InitParams, RootVisual, Loaded.
        public static Application Start(Assembly plugin, IDictionary<string, string> initParams, Uri documentUri)
        {
            ScriptableObjects.Clear();
            PageElements.Clear();
            PageFunctions.Clear();
            Windows.Clear();
            lock (System.Windows.Messaging.LocalMessageReceiver.Listening) System.Windows.Messaging.LocalMessageReceiver.Listening.Clear();
            lock (System.Windows.Media.CaptureSource.Started) System.Windows.Media.CaptureSource.Started.Clear();
            DocumentUri = documentUri;
            Deployment.Current.Dispatcher.Shutdown();
            Deployment.Current = new Deployment(new Dispatcher());
            Type appType = plugin.GetTypes().First(t => typeof(Application).IsAssignableFrom(t) && !t.IsAbstract);
            Application app = null;
            RunOnUI(() =>
            {
                app = (Application)Activator.CreateInstance(appType);
                app.Host = new SilverlightHost(initParams, new Uri(documentUri, "ClientBin/" + plugin.GetName().Name + ".xap"));
                app.RaiseStartup(new StartupEventArgs(initParams));
                foreach (FrameworkElement e in Tree(app.RootVisual).OfType<FrameworkElement>()) e.RaiseLoaded();
            });
            return app;
        }

        public static void Stop()
        {
            Application app = Application.Current;
            if (app == null) return;
            RunOnUI(() =>
            {
                foreach (FrameworkElement e in Tree(app.RootVisual).OfType<FrameworkElement>()) e.RaiseUnloaded();
                app.RaiseExit();
            });
        }

        public static void RunOnUI(Action a) { Deployment.Current.Dispatcher.Invoke(a); }

        // Waits until what is queued on the UI thread so far has run.
        public static void WaitForUI() { RunOnUI(() => { }); }

        public static IEnumerable<object> Tree(object root)
        {
            if (root == null) yield break;
            yield return root;
            foreach (object c in VisualTree.Children(root))
                foreach (object d in Tree(c)) yield return d;
        }

        // Mouse input as the browser delivered it: the event is raised on the element the position (relative to the
        // given element) lands on and bubbles to its holders.
        public static void Mouse(UIElement element, string eventName, Point position, int wheelDelta = 0)
        {
            MouseEventArgs e = eventName == "MouseWheel" ? new MouseWheelEventArgs(position, wheelDelta)
                : eventName.Contains("Button") ? new MouseButtonEventArgs(position) : new MouseEventArgs(position);
            e.Origin = element;
            UIElement hit = HitTest(element, position);
            e.OriginalSource = hit;
            hit.RaiseMouse(eventName, e);
        }

        // The element a position relative to the given one lands on: on a canvas, the topmost child that is shown and
        // whose bounds hold it (a shape only where it is filled), else the element itself.
        public static UIElement HitTest(UIElement element, Point position)
        {
            Canvas canvas = element as Canvas;
            if (canvas == null) return element;
            for (int i = canvas.Children.Count - 1; i >= 0; i--)
            {
                FrameworkElement c = canvas.Children[i] as FrameworkElement;
                if (c == null || c.Visibility != Visibility.Visible || !c.IsHitTestVisible) continue;
                if (c is System.Windows.Shapes.Shape && ((System.Windows.Shapes.Shape)c).Fill == null) continue;
                Rect? bounds = Bounds(c);
                if (bounds != null && bounds.Value.Contains(position)) return c;
            }
            return element;
        }

        /// <summary>
        /// This is a box from Canvas.Left/Top and the explicit Width and Height, so an element
        /// without both sizes is never hit. For a path, only its start, line and polyline points
        /// count. Silverlight uses the laid-out size and the real geometry, curves included.
        /// </summary>
        static Rect? Bounds(FrameworkElement e)
        {
            double left = Canvas.GetLeft(e), top = Canvas.GetTop(e);
            System.Windows.Shapes.Path path = e as System.Windows.Shapes.Path;
            if (path != null)
            {
                List<Point> points = new List<Point>();
                GeometryPoints(path.Data, points);
                if (points.Count == 0) return null;
                double minX = points.Min(p => p.X), minY = points.Min(p => p.Y);
                return new Rect(left + minX, top + minY, points.Max(p => p.X) - minX, points.Max(p => p.Y) - minY);
            }
            if (double.IsNaN(e.Width) || double.IsNaN(e.Height)) return null;
            return new Rect(left, top, e.Width, e.Height);
        }

        static void GeometryPoints(System.Windows.Media.Geometry g, List<Point> points)
        {
            System.Windows.Media.PathGeometry pg = g as System.Windows.Media.PathGeometry;
            if (pg != null)
                foreach (System.Windows.Media.PathFigure f in pg.Figures)
                {
                    points.Add(f.StartPoint);
                    foreach (System.Windows.Media.PathSegment s in f.Segments)
                    {
                        if (s is System.Windows.Media.LineSegment) points.Add(((System.Windows.Media.LineSegment)s).Point);
                        if (s is System.Windows.Media.PolyLineSegment) points.AddRange(((System.Windows.Media.PolyLineSegment)s).Points);
                    }
                }
            System.Windows.Media.GeometryGroup gg = g as System.Windows.Media.GeometryGroup;
            if (gg != null) foreach (System.Windows.Media.Geometry c in gg.Children) GeometryPoints(c, points);
            System.Windows.Media.LineGeometry lg = g as System.Windows.Media.LineGeometry;
            if (lg != null) points.AddRange(new[] { lg.StartPoint, lg.EndPoint });
        }

        public static void Click(Button button) { button.RaiseClick(); }

        // A local message to the receiver of that name that listens, raised on the UI thread; false if none listens.
        public static bool SendMessage(string receiverName, string message)
        {
            System.Windows.Messaging.LocalMessageReceiver r;
            lock (System.Windows.Messaging.LocalMessageReceiver.Listening)
                if (!System.Windows.Messaging.LocalMessageReceiver.Listening.TryGetValue(receiverName, out r)) return false;
            RunOnUI(() => r.Raise(message));
            return true;
        }

        // PCM from the microphone, to every capture source that runs; how many got it.
        public static int Capture(byte[] pcm)
        {
            System.Windows.Media.CaptureSource[] started;
            lock (System.Windows.Media.CaptureSource.Started) started = System.Windows.Media.CaptureSource.Started.ToArray();
            foreach (System.Windows.Media.CaptureSource c in started) c.Deliver(pcm);
            return started.Length;
        }
    }
}
