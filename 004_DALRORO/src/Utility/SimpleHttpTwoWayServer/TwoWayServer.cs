/*
 * Lets the program answer a URL with content pushed later: Push stores content in a per-URL
 * BlockingQueue, and a request for a URL that has a queue waits up to PushTimeout milliseconds for
 * the next item. Requests for URLs without a queue go to the two-way handler, as do start, stop
 * and error events. Start stores the two-way handler before passing this server as the base
 * handler. The dictionary is locked only for lookup and insert, so waiting requests do not block
 * pushes.
 */
using System.Collections.Generic;
using System.Net;
using DALRORO.Utility.Logging;
using DALRORO.Utility.SimpleHttpServer;

namespace DALRORO.Utility.SimpleHttpTwoWayServer
{
	public class TwoWayServer : HttpServer, IHttpServerHandler, ITwoWayServer
	{
		private static int s_defaultPushTimeout = 60*1000;
		private IHttpTwoWayServerHandler m_twoWayHandler;
		private IDictionary<string, BlockingQueue<PushedContent>> m_pushedContent = new Dictionary<string, BlockingQueue<PushedContent>>();
		private int m_pushTimeout = s_defaultPushTimeout;

		public void Start(IHttpTwoWayServerHandler handler, int listenPort)
		{
			m_twoWayHandler = handler;
			base.Start(this, listenPort);
		}

		public int PushTimeout
		{
			get { return m_pushTimeout; }
			set { m_pushTimeout = value; }
		}

		public void Push(string url, string contentType, byte[] content)
		{
			Push(url, contentType, content, PushedContent.EmptyCompletedHandler, null);
		}

		public void Push(string url, string contentType, byte[] content, PushCompletedHandler completed, object context)
		{
			lock (m_pushedContent)
			{
				// The queue is created on the first push to a URL and this class never removes it,
				// so every later request for that URL waits for a push.
				if (!m_pushedContent.ContainsKey(url))
				{
					m_pushedContent[url] = new BlockingQueue<PushedContent>();
				}

				var pushed = new PushedContent(url, contentType, content, completed, context);
				m_pushedContent[url].Enqueue(pushed);
			}
		}

		public void OnHttpServerStart(bool ok, string message)
		{
			m_twoWayHandler.OnHttpServerStart(ok, message);
		}

		public void OnHttpServerStop(string message)
		{
			m_twoWayHandler.OnHttpServerStop(message);
		}

		public void OnHttpServerError(string message)
		{
			m_twoWayHandler.OnHttpServerError(message);
		}

		public void OnHttpServerRequest(IHttpSession session, IHttpRequest request, IResponseHeaders headers)
		{
			BlockingQueue<PushedContent> pushed = null;

			lock (m_pushedContent)
			{
				if (m_pushedContent.ContainsKey(request.Url))
				{
					pushed = m_pushedContent[request.Url];
				}
			}

			if (pushed == null)
			{
				m_twoWayHandler.OnHttpServerRequest(session, request, headers);
				return;
			}

			var content = pushed.Dequeue(PushTimeout);
			// Dequeue returns null after PushTimeout, which is answered with 408 Request Timeout.
			if (content == null)
			{
				session.SendResponse(HttpStatusCode.RequestTimeout);
				return;
			}

			headers.ContentType = content.ContentType;

			var ok = session.SendResponse(System.Net.HttpStatusCode.OK, headers, content.Content);
			if (content.Completed != null && content.Completed != PushedContent.EmptyCompletedHandler)
			{
				content.Completed(content, ok);
			}
		}
	}
}
