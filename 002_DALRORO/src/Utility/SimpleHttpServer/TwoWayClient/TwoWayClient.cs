/*
 * Repeatedly POSTs to a set of observed URLs on one server address and reports each reply or
 * unexpected error through ObserveUrlEvent. Each URL has a reference count in m_observedUrls and
 * one thread-pool worker of its own. A real change of Address bumps a freshness counter and starts
 * a new worker per URL. A worker stops when its freshness is stale, the address is null, its URL
 * is no longer observed, or a newer worker has replaced it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using DALRORO.Utility.SimpleHttpServer.Client;

namespace DALRORO.Utility.SimpleHttpServer.TwoWayClient
{
	internal class TwoWayClient : HttpClient, ITwoWayClient
	{
		public TwoWayClient()
		{
			// Each worker copies this into its own client's RequestTimeout when it starts, so
			// later changes affect only workers started afterwards.
			ObserveTimeout = s_defaultObserveTimeout;
		}

		private const int s_defaultConnectRetryInterval = 2 * 1000; // 2 seconds
		private const int s_defaultObserveTimeout = Timeout.Infinite;

		/// <summary>
		/// Bumped on each real change of Address; workers capture it at start and exit once the
		/// counter has moved past their value.
		/// </summary>
		private int m_addressFreshness;

		public Common.HttpAddress Address
		{
			get { return m_address; }
			set 
			{
				// Setting an equal address, or null twice, does nothing, so workers are not
				// restarted needlessly.
				if (m_address == null && value == null) { return; }
				if (m_address != null && value != null && m_address.Equals(value)) { return; }
				// Incremented before the new address is stored, so every older worker sees its
				// freshness as stale at its next check.
				var freshness = Interlocked.Increment(ref m_addressFreshness);
				m_address = value;
				// Setting null starts nothing and makes every worker exit; setting a non-null
				// address afterwards restarts one per observed URL.
				if (m_address != null)
				{
					lock (m_observedUrls)
					{
						foreach (var url in m_observedUrls.Keys)
						{
							StartUrlObserver(url, freshness);
						}
					}
				}
			}
		}
		private Common.HttpAddress m_address;

		public int ObserveTimeout
		{
			get;
			set;
		}

		/// <summary>
		/// Maps each URL to its AddUrlObserver calls minus its RemoveUrlObserver calls; this lock
		/// also guards m_urlObservers.
		/// </summary>
		IDictionary<string, int> m_observedUrls = new Dictionary<string, int>(StringComparer.Ordinal);
		/// <summary>
		/// The worker started last for each URL; one that a later start replaced stops at its next check.
		/// </summary>
		IDictionary<string, ObserveUrlArg> m_urlObservers = new Dictionary<string, ObserveUrlArg>(StringComparer.Ordinal);

		public int ConnectRetryInterval
		{
			get { return m_ConnectRetryInterval; }
			set { m_ConnectRetryInterval = value; }
		}
		private int m_ConnectRetryInterval = s_defaultConnectRetryInterval;

		public void AddUrlObserver(string url)
		{
			lock (m_observedUrls)
			{
				// Only the first add starts a worker, e.g. adding a URL twice gives count 2 and
				// one worker; with no address yet, that worker exits at once and a later Address
				// set restarts it.
				if (!m_observedUrls.ContainsKey(url))
				{
					m_observedUrls[url] = 0;
					StartUrlObserver(url, m_addressFreshness);
				}
				++m_observedUrls[url];
			}
		}

		public void RemoveUrlObserver(string url)
		{
			lock (m_observedUrls)
			{
				if (!m_observedUrls.ContainsKey(url))
				{
					return;
				}
				// The worker is not stopped here; it exits at its next check, though a request
				// already in flight may still raise one event.
				if (--m_observedUrls[url] <= 0)
				{
					m_observedUrls.Remove(url);
				}
			}
		}

		private void StartUrlObserver(string url, int freshness)
		{
			var observeUrlArg = new ObserveUrlArg(url, freshness);
			// Stored before the work item is queued so the new worker passes its own identity
			// check on its first loop.
			m_urlObservers[url] = observeUrlArg;
			ThreadPool.QueueUserWorkItem(ObserveUrlThreadEntry, observeUrlArg);
		}

		private object m_observeUrlLock = new object();
		public event EventHandler<ObserveUrlEventArgs> ObserveUrlEvent
		{
			// Subscription changes share a lock with the snapshot taken in RaiseObserveUrlEvent.
			add { lock (m_observeUrlLock) { m_observeUrlEvent += value; } }
            remove { lock (m_observeUrlLock) { m_observeUrlEvent -= value; } }
		}
		private event EventHandler<ObserveUrlEventArgs> m_observeUrlEvent;

		private void RaiseObserveUrlEvent(ObserveUrlEventArgs e)
		{
			Delegate[] invocationList;
			lock (m_observeUrlLock)
			{
				if (m_observeUrlEvent == null)
				{
					return;
				}
				// The list is copied under the lock and handlers run outside it, so a handler can
				// subscribe or unsubscribe without blocking on the lock.
				invocationList = m_observeUrlEvent.GetInvocationList();
			}
			foreach (EventHandler<ObserveUrlEventArgs> d in invocationList)
			{
				// An exception from one handler is swallowed so the remaining handlers and the
				// worker loop go on.
				try
				{
					d(this, e);
				}
				catch
				{
				}
			}
		}

		private void ObserveUrlThreadEntry(object state)
		{
			var arg = state as ObserveUrlArg;
			IHttpClient hc = new HttpClient();
			hc.RequestTimeout = ObserveTimeout;
			for (; ; )
			{
				var address = Address;
				if (address == null)
				{
					return;
				}
				if (arg.Freshness < m_addressFreshness)
				{
					return;
				}
				lock (m_observedUrls)
				{
					// Exits if the URL was removed or a newer worker for it was stored.
					if (!m_observedUrls.ContainsKey(arg.Url) || m_urlObservers[arg.Url] != arg)
					{
						return;
					}
				}
				var started = DateTime.Now;
				try
				{
					HttpStatusCode status; 
					WebHeaderCollection headers;
					byte[] content;
					// POSTs with no body to the URL on the address read at the top of this pass.
					status = hc.Post(address, arg.Url, null, out headers, out content);
					var okEvent = new ObserveUrlOKEventArgs(arg.Url, status, headers, content);
					// A reply that arrives after Address has changed is dropped without an event.
					if (arg.Freshness < m_addressFreshness)
					{
						return;
					}
					RaiseObserveUrlEvent(okEvent);
					// After a success the next request starts at once, with no retry pause.
					continue;
				}
				catch (WebException)
				{
					// skip this error--normal to have network problems
				}
				catch (System.IO.IOException)
				{
					// Thrown if client or server doesn't respond.
				}
				catch (Exception e)
				{
					// Only unexpected errors become events; WebException and IOException are
					// retried silently.
					var errorEvent = new ObserveUrlErrorEventArgs(arg.Url, e.Message);
					RaiseObserveUrlEvent(errorEvent);
				}
				var ended = DateTime.Now;
				var elapsedTime = ended.Subtract(started);
				// With an interval of 2000 ms and an attempt that took 500 ms, the worker sleeps
				// 1500 ms; an attempt over 2000 ms retries at once.
				var needToSleepTime = ConnectRetryInterval - (int)elapsedTime.TotalMilliseconds;
				if (needToSleepTime > 0)
				{
					Thread.Sleep(needToSleepTime);
				}
			}
		}
	}

	/// <summary>
	/// Identifies one worker; m_urlObservers compares it by reference.
	/// </summary>
	internal class ObserveUrlArg
	{
		public readonly string Url;
		public readonly int Freshness;
		public ObserveUrlArg(string url, int freshness)
		{
			Url = url;
			Freshness = freshness;
		}
	}

	abstract internal class ObserveUrlEventArgs : EventArgs
	{
		public ObserveUrlEventArgs(string url)
		{
			Url = url;
		}
		public string Url { get; private set; }
	}

	internal class ObserveUrlOKEventArgs : ObserveUrlEventArgs
	{
		public ObserveUrlOKEventArgs(string url, HttpStatusCode status, WebHeaderCollection headers, byte[] content)
			: base(url)
		{
			Status = status;
			Headers = headers;
			Content = content;
		}
		public HttpStatusCode Status { get; private set; }
		public WebHeaderCollection Headers { get; private set; }
		public byte[] Content { get; private set; }
	}

	internal class ObserveUrlErrorEventArgs : ObserveUrlEventArgs
	{
		public ObserveUrlErrorEventArgs(string url, string error)
			: base(url)
		{
			Message = error;
		}
		public string Message { get; private set; }
	}
}
