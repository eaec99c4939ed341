/*
 * Fans items out to subscriber queues. A pool thread started by the constructor takes each item
 * from one inbound queue and copies it into every queue registered at that moment. A queue from
 * AllocateQueue gets only items forwarded after it was added, and after ReleaseQueue it gets no
 * more items but keeps what it already holds.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace DALRORO.Utility.SimpleHttpServer.Helpers
{
	/// <summary>
	/// MultiBlockingQueue distributes each entered event into
	/// all of its registered target queues
	/// </summary>
	class MultiBlockingQueue<T> : IDisposable
	{
		#region IDisposable Members

		/// <summary>
		/// Makes a second Dispose a no-op, so Close runs once.
		/// </summary>
		private bool disposed = false;

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (disposed)
				return;

			if (disposing)
			{
				Close();
			}

			disposed = true;
		}

		#endregion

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

		void DequeueThread(object state)
		{
			while (m_IsRunning)
			{
				var item = m_ItemQueue.Dequeue();

				if (!m_IsRunning)
					break;

				// If item was null, exit.
				if (item == null)
					return;

				// Because the lock is held while forwarding, AllocateQueue and ReleaseQueue wait
				// until the current item has reached every queue.
				lock (m_BlockingQueuesLock)
				{
					foreach (var q in m_BlockingQueues)
					{
						q.Enqueue(item);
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
			var bq = new BlockingQueue<T>();

			lock (m_BlockingQueuesLock)
				m_BlockingQueues.Add(bq);

			return bq;
		}

		public void ReleaseQueue(BlockingQueue<T> bq)
		{
			lock (m_BlockingQueuesLock)
				m_BlockingQueues.Remove(bq);
		}
	}
}
