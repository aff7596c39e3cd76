/*
 * Keeps a thread-safe queue of at most Limit items. Enqueue adds the item first and then drops the
 * oldest entries until the count fits again. It returns the last item dropped, or default(T) when
 * nothing had to be dropped.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace eaSie.Models
{
    public class FixedSizedQueue<T>
    {
        private readonly ConcurrentQueue<T> queue = new ConcurrentQueue<T>();
        private readonly object lockObject = new object();

        public int Limit { get; set; }

        public int CurrentLength => queue.Count;

        public IEnumerable<T> AsList()
        {
            // Returns a snapshot array, so later enqueues do not change what the caller holds.
            return queue.ToArray();
        }

        public bool HasEntry(T obj)
        {
            lock (lockObject)
            {
                foreach (T e in queue)
                {
                    if (e.Equals(obj))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public T Enqueue(T obj)
        {
            queue.Enqueue(obj);
            lock (lockObject)
            {
                T overflow = default(T);
                T overFlowMsg;
                // Worked example: with Limit 3 and three items queued, adding a fourth makes the
                // count 4, so the oldest item is dequeued and returned. Limit defaults to 0, so
                // until it is set, each new item is dequeued again at once and returned.
                while (queue.Count > Limit && queue.TryDequeue(out overFlowMsg))
                {
                    overflow = overFlowMsg;
                }
                return overflow;
            }
        }
    }

}
