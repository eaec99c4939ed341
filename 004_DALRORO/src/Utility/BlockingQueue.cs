/*
 * A queue whose Dequeue waits up to a timeout for an item; Enqueue adds under the m_waitEvent lock
 * and signals the event. The m_lock lock is held across the whole wait, so only one consumer waits
 * at a time, and Clear waits for it to finish.
 */
using System.Collections;
using System.Threading;

namespace DALRORO.Utility
{
	public class BlockingQueue<T> : Queue
	{
		private readonly AutoResetEvent m_waitEvent = new AutoResetEvent(false);
		private readonly object m_lock = new object();

		public void Enqueue(T item)
		{
			lock (m_waitEvent)
			{
				base.Enqueue(item);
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
					if (Count > 0)
					{
						// Clears any pending signal when an item is taken directly, so a later
						// waiter is not woken into an empty queue.
						m_waitEvent.Reset();
						return (T) base.Dequeue();
					}
				}

				if (!m_waitEvent.WaitOne(timeout, false))
				{
					return default(T);
				}

				lock (m_waitEvent)
					return (T) base.Dequeue();
			}
		}

		public void Clear()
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
