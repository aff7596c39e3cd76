using System.Collections.Concurrent;
using System.Collections.Generic;

namespace eaSie.Models
{
    public class FixedSizedQueue<T>
    {
        private readonly ConcurrentQueue<T> q = new ConcurrentQueue<T>();
        private readonly object lockObject = new object();

        public int Limit { get; set; }

        public int CurrentLength => q.Count;

        public IEnumerable<T> AsList()
        {
            return q.ToArray();
        }

        public bool HasEntry(T obj)
        {
            lock (lockObject)
            {
                foreach (T e in q)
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
            q.Enqueue(obj);
            lock (lockObject)
            {
                T overflow = default(T);
                T overFlowMsg;
                while (q.Count > Limit && q.TryDequeue(out overFlowMsg))
                {
                    overflow = overFlowMsg;
                }
                return overflow;
            }
        }
    }

}
