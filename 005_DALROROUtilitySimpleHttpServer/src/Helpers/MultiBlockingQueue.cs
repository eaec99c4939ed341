/*
 * Fans items out from one producer to many consumers. Enqueue puts an item on an inner queue, and
 * a thread-pool worker started by the constructor copies each item into every BlockingQueue handed
 * out by AllocateQueue. Each consumer drains its own queue at its own pace and returns it with
 * ReleaseQueue. A queue gets only the items the worker moves after that queue was allocated.
 * Close, which Dispose calls once, stops the worker.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading;

namespace DALRORO.Utility.SimpleHttpServer.Helpers
{
    /* Used to distribute data from one source to multiple clients processing at a speed suitable for each client */
    internal class MultiBlockingQueue<T> : IDisposable
    {
        private bool disposed;
        private BlockingQueue<T> m_ItemQueue = new BlockingQueue<T>();
        private bool m_IsRunning = true;

        private object m_BlockingQueuesLock = new object();
        private IList<BlockingQueue<T>> m_BlockingQueues = new List<BlockingQueue<T>>();


        public MultiBlockingQueue()
        {
            ThreadPool.QueueUserWorkItem(DequeueThread);
        }

        public void Enqueue(T item)
        {
            m_ItemQueue.Enqueue(item);
        }

        private void DequeueThread(object state)
        {
            while (m_IsRunning)
            {
                T item = m_ItemQueue.Dequeue();
                if (!m_IsRunning) break;
                // A null item also ends the worker, so enqueuing null stops distribution for every
                // consumer.
                if (item == null) return;
                // The lock keeps the consumer list from changing while an item is copied into each
                // queue.
                lock (m_BlockingQueuesLock)
                {
                    foreach (BlockingQueue<T> bq in m_BlockingQueues)
                    {
                        bq.Enqueue(item);
                    }
                }
            }
        }

        public void Close()
        {
            m_IsRunning = false;
            // Wakes the worker, which then sees the flag and ends.
            m_ItemQueue.Enqueue(default(T));
        }

        public BlockingQueue<T> AllocateQueue()
        {
            BlockingQueue<T> bq = new BlockingQueue<T>();
            lock (m_BlockingQueuesLock)
            {
                m_BlockingQueues.Add(bq);
            }
            return bq;
        }

        public void ReleaseQueue(BlockingQueue<T> bq)
        {
            lock (m_BlockingQueuesLock)
            {
                m_BlockingQueues.Remove(bq);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    Close();
                }
                this.disposed = true;
            }
        }
    }
}
