// Stand-in of the Silverlight runtime (System.Windows.Threading): the plug-in's UI thread. Every host command and
// every BeginInvoke runs on it, one after the other; an exception there goes to Application.UnhandledException.
using System.Collections.Concurrent;
using System.Threading;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        readonly Thread _thread;

        internal Dispatcher()
        {
            _thread = new Thread(Run) { IsBackground = true, Name = "UI thread" };
            _thread.Start();
        }

        public bool CheckAccess() { return Thread.CurrentThread == _thread; }

        public DispatcherOperation BeginInvoke(Action a)
        {
            _queue.Add(a);
            return new DispatcherOperation();
        }

        public DispatcherOperation BeginInvoke(Delegate d, params object[] args)
        {
            _queue.Add(() => d.DynamicInvoke(args));
            return new DispatcherOperation();
        }

        // Runs a on the UI thread and waits for it (the host's way in); its exception is thrown here.
        internal void Invoke(Action a)
        {
            if (CheckAccess()) { a(); return; }
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                _queue.Add(() =>
                {
                    try { a(); }
                    catch (Exception ex) { error = ex; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null) throw new Reflection.TargetInvocationException(error);
        }

        internal void Shutdown() { _queue.CompleteAdding(); }

        void Run()
        {
            foreach (Action a in _queue.GetConsumingEnumerable())
            {
                try { a(); }
                catch (Exception ex)
                {
                    if (ex is Reflection.TargetInvocationException && ex.InnerException != null) ex = ex.InnerException;
                    Application app = Application.Current;
                    if (app == null || !app.RaiseUnhandledException(ex))
                        Silverlight.HostHooks.Print("Unhandled: " + ex);
                }
            }
        }
    }

    public class DispatcherOperation { }
}
