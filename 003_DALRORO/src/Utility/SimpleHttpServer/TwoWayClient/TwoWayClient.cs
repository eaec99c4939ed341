/*
 * Long-polls a server. For each observed URL, a pool worker POSTs repeatedly with a null body and
 * raises ObserveUrlEvent with the response or an error. Each worker carries a freshness number;
 * changing Address raises the counter, which retires the old workers and starts new ones.
 * Observation is counted per URL, and the lock on m_observedUrls guards both dictionaries.
 */
using System;
using System.Collections.Generic;
using DALRORO.Utility.SimpleHttpServer.Common;
using System.Net;
using System.Threading;
using System.IO;
using DALRORO.Utility.SimpleHttpServer.Client;

namespace DALRORO.Utility.SimpleHttpServer.TwoWayClient
{
	class TwoWayClient
		: HttpClient, ITwoWayClient
	{
		/// <summary>
		/// Minimum spacing, in ms, between the starts of two requests when a request does not
		/// succeed.
		/// </summary>
		private const int s_defaultConnectRetryInterval = 2000; //ms
		private const int s_defaultObserveTimeout = Timeout.Infinite;

		/// <summary>
		/// Generation counter; a worker whose stored value is lower has expired.
		/// </summary>
		private int m_addressFreshness;
		private HttpAddress m_address;

		public TwoWayClient()
		{
			ObserveTimeout = s_defaultObserveTimeout;
		}

		public HttpAddress Address
		{
			get
			{
				return m_address;
			}
			// Setting an equal address does nothing. Any other value raises the counter, even
			// null, which stops the running workers. A non-null address then starts fresh workers:
			// with workers at 3, a change makes the counter 4, and the old workers see 3 < 4 and
			// exit.
			set
			{
				// In case both old and new address is null
				if (m_address == null && value == null)
					return;

				// In case new address is the same
				if (m_address != null &&
					value != null &&
					m_address.Equals(value))
				{
					return;
				}

				// Remember the (new) address fresh
				int freshness =
					Interlocked.Increment(ref m_addressFreshness);

				// Assign new address
				m_address = value;

				// If new (non-null) address, start a thread
				if (m_address != null)
				{
					lock (m_observedUrls)
					{
						foreach (string url in m_observedUrls.Keys)
						{
							this.StartUrlObserver(url, freshness);
						}
					}
				}
			}
		}

		public int ObserveTimeout { get; set; }

		private IDictionary<string, int> m_observedUrls =
			new Dictionary<string, int>(StringComparer.Ordinal);
		// The worker started last for each URL; one that a later start replaced stops at its next check.
		private IDictionary<string, ObserveUrlArg> m_urlObservers =
			new Dictionary<string, ObserveUrlArg>(StringComparer.Ordinal);

		private int m_ConnectRetryInterval = s_defaultConnectRetryInterval;
		private object m_observeUrlLock = new object();

		public int ConnectRetryInterval
		{
			get { return m_ConnectRetryInterval; }
			set { m_ConnectRetryInterval = value; }
		}

		/// <summary>
		/// The first add starts a worker at the current freshness, and later adds only count, so
		/// adding twice and removing once keeps the URL observed. If no address is set yet, the
		/// worker exits at once, and a later Address assignment starts another.
		/// </summary>
		public void AddUrlObserver(string url)
		{
			lock (m_observedUrls)
			{
				if (!m_observedUrls.ContainsKey(url))
				{
					m_observedUrls[url] = 0;
					this.StartUrlObserver(url, m_addressFreshness);
				}

				m_observedUrls[url]++;
			}
		}

		public void RemoveUrlObserver(string url)
		{
			lock (m_observedUrls)
			{
				if (!m_observedUrls.ContainsKey(url))
					return;

				if (--m_observedUrls[url] <= 0)
					m_observedUrls.Remove(url);
			}
		}

		private void StartUrlObserver(string url, int freshness)
		{
			var arg = new ObserveUrlArg(url, freshness);
			m_urlObservers[url] = arg;

			ThreadPool.QueueUserWorkItem(
				ObserveUrlThreadEntry, arg);
		}

		public event EventHandler<ObserveUrlEventArgs> ObserveUrlEvent
		{
			add
			{
				lock (m_observeUrlLock)
					m_observeUrlEvent += value;
			}
			remove
			{
				lock (m_observeUrlLock)
					m_observeUrlEvent -= value;
			}
		}
		private event EventHandler<ObserveUrlEventArgs> m_observeUrlEvent;

		/// <summary>
		/// Copies the delegate under the lock, then calls each handler outside it, one by one.
		/// Exceptions are swallowed, so a failing handler neither skips the others nor ends the
		/// worker thread.
		/// </summary>
		private void RaiseObserveUrlEvent(ObserveUrlEventArgs e)
		{
			EventHandler<ObserveUrlEventArgs> evlist;
			
			lock (m_observeUrlLock)
			{
				if (m_observeUrlEvent == null)
					return;

				evlist = m_observeUrlEvent;
			}

			foreach (var ev in evlist.GetInvocationList())
			{
				var handler = (EventHandler<ObserveUrlEventArgs>)ev;

				try
				{
					handler(this, e);
				}
				catch
				{
				}
			}
		}

		void ObserveUrlThreadEntry(object state)
		{
			var arg = state as ObserveUrlArg;

			// Each worker has its own client, and its timeout is read from ObserveTimeout once,
			// when the worker starts.
			IHttpClient client = new HttpClient();
			client.RequestTimeout = ObserveTimeout;

			for (; ; )
			{
				var addr = this.Address;

				// Exit if no server address
				if (addr == null)
					break;

				// Exit if this thread has expired
				if (arg.Freshness < m_addressFreshness)
					break;

				// Exit if we're no longer observing url
				lock (m_observedUrls)
				{
					if (!m_observedUrls.ContainsKey(arg.Url) || m_urlObservers[arg.Url] != arg)
						break;
				}

				// Perform HTTP request
				var startt = DateTime.Now;
				try
				{
					WebHeaderCollection headers;
					byte[] content;

					var status = client.Post(addr, arg.Url,
						null, out headers, out content);

					var evObserveOK =
						new ObserveUrlOKEventArgs(arg.Url,
							status, headers, content);

					// Rechecked after the request, so a reply that comes in after an address
					// change is dropped. Any status Post returns counts as a reply, and success
					// loops straight into the next request without sleeping.
					if (arg.Freshness < m_addressFreshness)
						break;

					this.RaiseObserveUrlEvent(evObserveOK);

					continue;
				}
				// Recoverable errors, just try again
				catch (WebException)
				{
				}
				catch (IOException)
				{
				}
				// Forward all other for logs
				catch (Exception x)
				{
					var evObserveError = new ObserveUrlErrorEventArgs(
						arg.Url, x.Message);

					this.RaiseObserveUrlEvent(evObserveError);
				}

				var endt = DateTime.Now;

				var diff = endt.Subtract(startt);
				// Sleeps only what is left of the interval. With the default 2000, a failure after
				// 350 ms sleeps 1650 ms, and a failure after 2500 ms doesn't sleep.
				int sleept = ConnectRetryInterval - (int)diff.TotalMilliseconds;

				if (sleept > 0)
					Thread.Sleep(sleept);
			}
		}
	}

	/// <summary>
	/// Worker identity; the reference itself, not its values, tells whether a worker is still the
	/// current one for its URL.
	/// </summary>
	class ObserveUrlArg
	{
		public readonly string Url;
		public readonly int Freshness;

		public ObserveUrlArg(string url, int freshness)
		{
			Url = url;
			Freshness = freshness;
		}
	}
}
