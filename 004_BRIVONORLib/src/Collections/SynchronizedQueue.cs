using System.Collections.Generic;
using System.Threading;

namespace BRIVONOR.Lib.Collections
{
    /// <summary>
    /// A first-in first-out queue shared between threads: Dequeue waits while the queue is empty.
    /// </summary>
    public class SynchronizedQueue<T>
    {
        private readonly Queue<T> mQueue = new Queue<T>();

        public int Count
        {
            get { lock (mQueue) return mQueue.Count; }
        }

        public void Enqueue(T item)
        {
            lock (mQueue)
            {
                mQueue.Enqueue(item);
                Monitor.PulseAll(mQueue);
            }
        }

        public T Dequeue()
        {
            lock (mQueue)
            {
                while (mQueue.Count == 0)
                {
                    Monitor.Wait(mQueue);
                }
                return mQueue.Dequeue();
            }
        }

        public void Clear()
        {
            lock (mQueue) mQueue.Clear();
        }
    }
}
