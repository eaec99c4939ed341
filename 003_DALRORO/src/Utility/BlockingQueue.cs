using System.Collections.Generic;
using System.Threading;

namespace DALRORO.Utility
{
    /// <summary>
    /// An implementation of the blocking queue with support for most (not all) generic
    /// queue operations.
    /// </summary>
    public class BlockingQueue<T> : Queue<T>
    {
        /// <summary>
        /// Signals that items are waiting. Enqueue and the checks of Count both lock on this event
        /// object, while m_lock lets only one consumer at a time block.
        /// </summary>
        private AutoResetEvent m_waitEvent = new AutoResetEvent(false);
        private object m_lock = new object();

        /// <summary>
        /// Adds an object to the end of the queue. This method is thread safe.
        /// </summary>
        /// <param name="item">The object to be added to the end of the queue.</param>
        new public void Enqueue(T item)
        {
            // Only the event is locked here, not m_lock, so a producer never waits behind a
            // consumer blocked in WaitOne.
            lock (m_waitEvent)
            {
                base.Enqueue(item);
                m_waitEvent.Set();
            }
        }

        /// <summary>
        /// Gets the object at the beginning of the queue and releases it.
        /// </summary>
        /// <returns>The object that is removed from the beginning of the queue.</returns>
        new public T Dequeue()
        {
            return Dequeue(Timeout.Infinite);
        }

        /// <summary>
        /// This method waits for a specified time for a object to enter the queue.
        /// 
        /// Timeout value is specified in milliseconds.
        /// </summary>
        /// <param name="timeout">
        /// Number of milliseconds this operation is allowed to wait for an object.
        /// </param>
        /// <returns>
        /// An object or default(T) if no object is inserted within <paramref name="timeout"/> milliseconds.
        /// </returns>
        new public T Dequeue(int timeout)
        {
            lock (m_lock)
            {
                lock (m_waitEvent)
                {
                    if (this.Count > 0)
                    {
                        // Items are already queued, so any stale signal is cleared and the item is
                        // taken without waiting.
                        m_waitEvent.Reset();
                        return base.Dequeue();
                    }
                }

                // A timeout of -1 waits forever. On timeout default(T) is returned, which for
                // reference types cannot be told apart from a queued null.
                if (m_waitEvent.WaitOne(timeout))
                {
                    // Base.Dequeue runs under the lock that Enqueue holds, so a producer can't
                    // change the queue meanwhile.
                    lock (m_waitEvent)
                        return base.Dequeue();
                }

                return default(T);
            }
        }

        /// <summary>
        /// Clears the entire queue.
        /// </summary>
        new public void Clear()
        {
            lock (m_lock)
            {
                lock (m_waitEvent)
                {
                    base.Clear();
                    m_waitEvent.Reset();
                }
            }
        }
    }
}
