namespace EvtaFen.Threading
{
    /// <summary>
    /// Counting semaphore: WaitOne takes a count or times out, Release gives one back.
    /// </summary>
    public class Semaphore
    {
        private readonly object _lock = new object();
        private int _count;

        public Semaphore(int initialCount)
        {
            _count = initialCount;
        }

        /// <summary>
        /// Waits for a count at most timeout ms; false when none came.
        /// </summary>
        public bool WaitOne(int timeout)
        {
            lock (_lock)
            {
                var end = System.DateTime.UtcNow.AddMilliseconds(timeout);
                while (_count == 0)
                {
                    var left = (int)(end - System.DateTime.UtcNow).TotalMilliseconds;
                    if (left <= 0 || !System.Threading.Monitor.Wait(_lock, left))
                        return false;
                }
                _count--;
                return true;
            }
        }

        public void Release()
        {
            lock (_lock)
            {
                _count++;
                System.Threading.Monitor.Pulse(_lock);
            }
        }
    }
}
