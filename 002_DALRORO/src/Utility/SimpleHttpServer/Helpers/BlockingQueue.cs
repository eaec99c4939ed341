using System.Threading;
using System.Collections.Generic;

namespace DALRORO.Utility.SimpleHttpServer.Helpers
{
	/// <summary>
	/// Queue whose Dequeue blocks until an item arrives or the timeout runs out.
	/// </summary>
	internal class BlockingQueue<T>
	{
		private Queue<T> m_queue = new Queue<T>();
		private AutoResetEvent m_waitEvent = new AutoResetEvent(false);
		private object m_lock = new object();

        /// <summary>
        /// Enqueue an item and then signal any queued up
        /// consummers.
        /// </summary>
        /// <param name="item">
        /// The item to enqueue
        /// </param>
        public void Enqueue(T item)
		{
			// Enqueue and the non-blocking path of Dequeue share this lock, so the item count and
			// the event change together.
			lock (m_waitEvent)
			{
				m_queue.Enqueue(item);
				m_waitEvent.Set();
			}
		}

        /// <summary>
        /// Wait (roughly forever for gc to clean up threads)
        /// when the queue is empty until there's another
        /// item to be de-queued.
        /// </summary>
        public T Dequeue()
        {
            return Dequeue(Timeout.Infinite);
        }

        /// <summary>
        /// Wait on producers if and only if we already haven't
        /// gotten the specific event signal
        /// </summary>
        /// <returns>A T if an event was signaled, null otherwise</returns>
        public T Dequeue(int timeout)
        {
            // The outer lock lets only one consumer wait at a time, so one signal wakes exactly
            // one dequeuer.
            lock (m_lock)
            {
                lock (m_waitEvent)
                {
                    if (m_queue.Count > 0)
                    {
                        m_waitEvent.Reset();
                        return m_queue.Dequeue();
                    }
                }
                // On timeout the result is default(T), which for a value type cannot be told apart
                // from a real item.
                if (!m_waitEvent.WaitOne(timeout))
                {
                    return default(T);
                }
                // Dequeues under the lock Enqueue holds, so a producer can't change the queue meanwhile.
                lock (m_waitEvent)
                    return m_queue.Dequeue();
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
