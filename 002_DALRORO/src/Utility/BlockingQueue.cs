using System.Collections.Generic;
using System.Threading;

namespace DALRORO.Utility
{
    /// <summary>
    /// A queue whose Dequeue waits for an item to arrive.
    /// </summary>
    public class BlockingQueue<T> : Queue<T>
    {
        /// <summary>
        /// Reset the event because we don't know if anything's in the queue yet.
        /// </summary>
        private AutoResetEvent m_waitEvent = new AutoResetEvent(false);

        /// <summary>
        /// Async end Dequeue operations in correct order.
        /// </summary>
        private object m_lock = new object();
        /// <summary>
        /// Enqueue.
        /// </summary>
        /// <param name="item"></param>
        public void Enqueue(T item)
        {
            //lock this scope, because there can be threads on EndDequeue (Session timeout)
            lock (m_waitEvent)
            {
                // The item is added and the event is set under the same lock, so a Dequeue that
                // checks Count under that lock cannot miss the signal.
                base.Enqueue(item);    //<-- Add Base Implementation
                m_waitEvent.Set();     //<-- Notify Waiting Threads
            }
        }

        /// <summary>
        /// Wait infinitely for the next item in the queue.
        /// </summary>
        /// <returns>The object on te front of the queue</returns>
        public T Dequeue()
        {
            return Dequeue(Timeout.Infinite);
        }

        /// <summary>
        /// Dequeue an object from the collection within a specified period of time.
        /// </summary>
        /// <param name="timeout">How long to wait for the object in milliseconds.</param>
        /// <returns>The object on te front of the queue</returns>
        public T Dequeue(int timeout)
        {
            //async continuation must be in order, use this lock to achieve it
            lock (m_lock)
            {
                // The fast path resets the event while removing an item, so a signal left over
                // from an earlier Enqueue does not wake a later waiter.
                lock (m_waitEvent)
                    if (base.Count > 0)
                    {
                        m_waitEvent.Reset();
                        return base.Dequeue();
                    }

                // The outer lock is held during the wait, so only one consumer waits at a time and
                // callers are served in arrival order. The item is taken under the lock Enqueue holds.
                if (m_waitEvent.WaitOne(timeout))
                    lock (m_waitEvent)
                        return base.Dequeue();
                               
            }
            // On timeout this returns default(T), which cannot be told apart from a stored default
            // value.
            return default(T);
        }

        /// <summary>
        /// Clears the underlying queue.
        /// </summary>
        public void Clear()
        {
            lock (m_lock)
            {
                lock (m_waitEvent)
                {
                    base.Clear();
                    // The event is reset together with the clear, so a waiter does not wake up to
                    // an empty queue.
                    m_waitEvent.Reset();
                }   
            }
            
        }
    }
}
