/*
 * Fans items out to many consumers. Enqueue puts each item on one inner queue, and a thread-pool
 * worker started by the constructor takes items off it. The worker copies each item to every queue
 * handed out by AllocateQueue until ReleaseQueue drops that queue. A queue receives only items
 * broadcast after it was allocated. Close or Dispose stops the worker.
 */
using System;
using System.Threading;
using System.Collections.Generic;

namespace DALRORO.Utility.SimpleHttpServer.Helpers
{
	internal class MultiBlockingQueue<T> : IDisposable
	{
		private bool disposed = false;
		private BlockingQueue<T> m_ItemQueue = new BlockingQueue<T>();
		private bool m_IsRunning = true;
		private IList<BlockingQueue<T>> m_BlockingQueues = new List<BlockingQueue<T>>();
		private object m_BlockingQueuesLock  = new object();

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
			// Close and Dispose clear the flag and queue an empty item, which wakes the worker so
			// that it ends.
			while (m_IsRunning)
			{
				T item = m_ItemQueue.Dequeue();
				if (!m_IsRunning) { break; }
				// A null item ends the worker just as Close's marker does, so a null value is
				// never broadcast.
				if (item == null) { return; }

				// The list is locked during the copy so AllocateQueue and ReleaseQueue cannot
				// change it mid-iteration.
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
			m_ItemQueue.Enqueue(default(T));
		}

		public BlockingQueue<T> AllocateQueue()
		{
			var bq = new BlockingQueue<T>();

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

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if(!disposed)
			{
				if (disposing)
				{
					Close();
				}
				disposed = true;
			}
		}

		#endregion
	}
}
