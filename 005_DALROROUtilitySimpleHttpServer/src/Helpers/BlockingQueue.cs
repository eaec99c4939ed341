/*
 * Guards the queue with m_waitEvent used as a monitor, and uses that same object's auto-reset
 * signal to wake a waiting reader. m_lock lets only one Dequeue or Clear run at a time. A reader
 * holds it while waiting, so a second reader waits on the lock, and its own timeout starts only
 * once it gets the lock. A timed-out Dequeue returns default(T), which callers read as no item.
 */
using System.Collections;
using System.Threading;

namespace DALRORO.Utility.SimpleHttpServer.Helpers
{
    /// <summary>
    /// This class encapsulates a queue that supports blocking on an empty queue.
    /// The only blocking supported is the blocked Dequeue call on an empty queue.
    /// <remarks>Thread-safe</remarks>
    /// </summary>
    internal class BlockingQueue<T>
    {
        private Queue m_queue = new Queue();
        private AutoResetEvent m_waitEvent = new AutoResetEvent(false);
        private object m_lock = new object();

        public void Enqueue(T item)
        {
            lock (m_waitEvent)
            {
                m_queue.Enqueue(item);
                m_waitEvent.Set();
            }
        }

        public T Dequeue()
        {
            return Dequeue(Timeout.Infinite);
        }

        public T Dequeue(int timeout)
        {
            lock (m_lock)
            {
                lock (m_waitEvent)
                {
                    if (m_queue.Count > 0)
                    {
                        // Clears any signal left by earlier Enqueue calls, since their items are
                        // taken here without waiting.
                        m_waitEvent.Reset();
                        return (T)m_queue.Dequeue();
                    }
                }

                if (!m_waitEvent.WaitOne(timeout, false))
                {
                    return default(T);
                }
                lock (m_waitEvent)
                    return (T)m_queue.Dequeue();
            }
        }

        public void Clear()
        {
            lock (m_lock)
            {
                lock (m_waitEvent)
                {
                    m_queue.Clear();
                    m_waitEvent.Reset();
                }
            }
        }
    }
}
