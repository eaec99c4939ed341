/*
 * A thread-safe FIFO whose readers block until an item arrives or a timeout passes. Consumers are
 * serialized by m_lock, so only one of them at a time waits on the auto-reset event.
 */
using System.Collections.Generic;
using System.Threading;

namespace DALRORO.Utility.SimpleHttpServer.Helpers
{
	class BlockingQueue<T>
	{
		Queue<T> m_queue = new Queue<T>();
		AutoResetEvent m_waitEvent = new AutoResetEvent(false);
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

		/// <summary>
		/// Takes an item at once if one is queued; otherwise it waits up to timeout milliseconds.
		/// On timeout it returns default(T), which a caller can't tell apart from a queued default
		/// item.
		/// </summary>
		public T Dequeue(int timeout)
		{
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

				if (!m_waitEvent.WaitOne(timeout))
					return default(T);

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
