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

        // Mouse input as the browser delivered it: the event is raised on the element and bubbles to its holders.
        public static void Mouse(UIElement element, string eventName, Point position, int wheelDelta = 0)
        {
            MouseEventArgs e = eventName == "MouseWheel" ? new MouseWheelEventArgs(position, wheelDelta)
                : eventName.Contains("Button") ? new MouseButtonEventArgs(position) : new MouseEventArgs(position);
            e.OriginalSource = element;
            element.RaiseMouse(eventName, e);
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
