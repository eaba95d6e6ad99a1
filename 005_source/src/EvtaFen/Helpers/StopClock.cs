using System.Diagnostics;

namespace EvtaFen.Helpers
{
    /// <summary>
    /// Times a named step and writes its duration to the debug output.
    /// </summary>
    public class StopClock
    {
        string name;
        readonly Stopwatch watch = new Stopwatch();

        public StopClock(string name)
        {
            Reset(name);
        }

        public void Reset(string name)
        {
            this.name = name;
            watch.Restart();
        }

        public void LogDuration()
        {
            Debug.WriteLine(string.Format("{0}: {1} ms", name, watch.ElapsedMilliseconds));
        }
    }
}
