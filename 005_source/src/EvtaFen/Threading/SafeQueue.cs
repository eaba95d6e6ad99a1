using System.Collections.Generic;

namespace EvtaFen.Threading
{
    /// <summary>
    /// Queue shared between threads: Dequeue waits for an item or times out.
    /// </summary>
    public class SafeQueue<T> where T : class
    {
        private readonly Queue<T> _queue = new Queue<T>();

        public void Enqueue(T item)
        {
            lock (_queue)
            {
                _queue.Enqueue(item);
                // Wakes one Dequeue that is waiting.
                System.Threading.Monitor.Pulse(_queue);
            }
        }

        /// <summary>
        /// The first item, or null when none came within timeout ms.
        /// </summary>
        public T Dequeue(int timeout)
        {
            lock (_queue)
            {
                // The deadline is fixed once, so a wake-up that finds the queue empty again does
                // not lengthen the wait.
                var end = System.DateTime.UtcNow.AddMilliseconds(timeout);
                while (_queue.Count == 0)
                {
                    var left = (int)(end - System.DateTime.UtcNow).TotalMilliseconds;
                    // A timeout of zero or less returns null at once when the queue is empty. Wait
                    // returning false means the time ran out.
                    if (left <= 0 || !System.Threading.Monitor.Wait(_queue, left))
                        return null;
                }
                return _queue.Dequeue();
            }
        }

        public void Clear()
        {
            lock (_queue)
            {
                _queue.Clear();
            }
        }
    }
}
