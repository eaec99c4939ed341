/*
 * Adds server push to HttpServer by long polling. Push puts content on a fan-out queue for its
 * URL. The first request a session makes for a pushed URL gives that session its own queue, and
 * each such request waits up to PushTimeout for the next item, returning it with 200 or sending
 * 408 if none comes. Requests for URLs that were never pushed or started go to the two-way
 * handler, as do server and session events. When a session stops, its queues are released.
 */
using System;
using System.Collections.Generic;
using DALRORO.Utility.SimpleHttpServer.Common;
using System.Net;
using DALRORO.Utility.SimpleHttpServer.Helpers;
using DALRORO.Utility.SimpleHttpServer.Server;

namespace DALRORO.Utility.SimpleHttpServer.TwoWayServer
{
    internal class TwoWayServer : HttpServer, IHttpServerHandler, ITwoWayServer
    {
        private class PushedContentQueue : MultiBlockingQueue<PushedContent>
        {
        }

        /// <summary>
        /// Maps each URL to the fan-out queue that Push feeds.
        /// </summary>
        private class PushedContentMap : Dictionary<string, PushedContentQueue>
        {
        }

        /// <summary>
        /// For one session, maps each URL to that session's own queue from the fan-out.
        /// </summary>
        private class ContentQueue : Dictionary<string, BlockingQueue<PushedContent>>
        {
        }

        private class SessionContentQueue : Dictionary<IHttpSession, ContentQueue>
        {
        }

        private int m_pushTimeout = s_defaultPushTimeout;
        private SessionContentQueue m_SessionContentQueue = new SessionContentQueue();
        private PushedContentMap m_PushedContentMap = new PushedContentMap();
        /// <summary>
        /// Guards both maps; every lookup or change to them takes this lock.
        /// </summary>
        private object m_ContentQueueLock = new object();

        /// <summary>
        /// Throws, so the server starts only through the overload that takes
        /// IHttpTwoWayServerHandler.
        /// </summary>
        public void Start(IHttpServerHandler handler, int listenPort)
        {
            throw new NotImplementedException("Use DALRORO.Utility.SimpleHttpServer.TwoWayServer.Start() instead");
        }

        private IHttpTwoWayServerHandler m_twoWayHandler;

        public void Start(IHttpTwoWayServerHandler handler, int listenPort)
        {
            // The handler is set before base.Start because the callbacks below forward to it.
            m_twoWayHandler = handler;
            base.Start(this, listenPort);
        }

        #region ITwoWayServer Members

        /// <summary>
        /// The time in milliseconds that a request for a pushed URL waits; the default is 60000.
        /// </summary>
        public int PushTimeout
        {
            get
            {
                return m_pushTimeout;
            }
            set
            {
                m_pushTimeout = value;
            }
        }

        /// <summary>
        /// Registers the URL with no content, so requests for it from then on wait for pushes
        /// instead of going to the handler.
        /// </summary>
        public void StartPush(string url)
        {
            GetPushedContentQueue(url);
        }

        public void Push(string url, string contentType, byte[] content)
        {
            Push(url, contentType, content, PushedContent.EmptyCompletedHandler, null);
        }

        /// <summary>
        /// Creates the URL's queue if needed. The item is handed on asynchronously and reaches only
        /// sessions whose queue for this URL exists at that moment, where it waits for that
        /// session's next request.
        /// </summary>
        public void Push(string url, string contentType, byte[] content, PushCompletedHandler completed, object context)
        {
            PushedContentQueue pushedContentQueue = GetPushedContentQueue(url);
            PushedContent pushedContent = new PushedContent(
                url, 
                contentType, 
                content,
                completed, 
                context);
            pushedContentQueue.Enqueue(pushedContent);
        }

        #endregion

        #region IHttpServerHandler Members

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

        public void OnHttpSessionStart(IHttpSession session)
        {
            m_twoWayHandler.OnHttpSessionStart(session);
        }

        public void OnHttpSessionStop(IHttpSession session)
        {
            m_twoWayHandler.OnHttpSessionStop(session);
            // The handler is told first; then the session's queues are detached so the fan-out
            // stops filling them.
            ReleaseSessionContentQueue(session);
        }

        /// <summary>
        /// Returns null for a URL that was never pushed or started; otherwise creates the session's
        /// map and its queue on first use. Example: after StartPush("/news"), a session's first
        /// request for "/news" allocates its queue, and later pushes collect there.
        /// </summary>
        private BlockingQueue<PushedContent> GetContentQueue(IHttpSession session, string url)
        {
            lock (m_ContentQueueLock)
            {
                if (!m_PushedContentMap.ContainsKey(url))
                {
                    return null;
                }
                PushedContentQueue pbq = m_PushedContentMap[url];
                if (!m_SessionContentQueue.ContainsKey(session))
                {
                    m_SessionContentQueue[session] = new ContentQueue();
                }
                ContentQueue contentQueue = m_SessionContentQueue[session];
                if (!contentQueue.ContainsKey(url))
                {
                    contentQueue[url] = pbq.AllocateQueue();
                }
                return contentQueue[url];
            }
        }

        private PushedContentQueue GetPushedContentQueue(string url)
        {
            lock (m_ContentQueueLock)
            {
                if (!m_PushedContentMap.ContainsKey(url))
                {
                    m_PushedContentMap[url] = new PushedContentQueue();
                }
                return m_PushedContentMap[url];
            }
        }

        private void ReleaseSessionContentQueue(IHttpSession session)
        {
            lock (m_ContentQueueLock)
            {
                if (!m_SessionContentQueue.ContainsKey(session))
                {
                    return;
                }
                ContentQueue contentQueue = m_SessionContentQueue[session];
                foreach (KeyValuePair<string, BlockingQueue<PushedContent>> kvp in contentQueue)
                {
                    string url = kvp.Key;
                    BlockingQueue<PushedContent> bq = kvp.Value;
                    // A URL enters a session map only after it is in the push map, and push-map
                    // entries are never removed, so this lookup finds it.
                    PushedContentQueue pbq = m_PushedContentMap[url];
                    pbq.ReleaseQueue(bq);
                }
                m_SessionContentQueue.Remove(session);
            }
        }

        private static int s_defaultPushTimeout = 60 * 1000 /* ms */;
        /// <summary>
        /// The length in milliseconds of each wait slice in OnHttpSessionRequest.
        /// </summary>
        private static int s_dequeueTryPushTimeout = 1 * 1000 /* ms */;


        public void OnHttpSessionRequest(IHttpSession session, IHttpRequest request, IResponseHeaders headers)
        {
            BlockingQueue<PushedContent> bq = GetContentQueue(session, request.Url);
            if (bq == null)
            {
                m_twoWayHandler.OnHttpSessionRequest(session, request, headers);
                return;
            }
            try
            {
                // The absolute deadline, on the millisecond clock of Environment.TickCount.
                int finish = Environment.TickCount + PushTimeout;
                PushedContent content;
                // The deadline is compared by difference, which stays right when the tick count wraps.
                do
                {
                    // Waits in one-second slices so a dropped connection or a passed deadline is
                    // noticed within about a second; the 60000 default allows about 60 slices.
                    content = bq.Dequeue(s_dequeueTryPushTimeout);
                } while (content == null && (Environment.TickCount - finish < 0 && session.IsConnected));
                // A disconnected session gets no response.
                if (!session.IsConnected)
                {
                    return;
                }
                if (content == null)
                {
                    session.SendResponse(HttpStatusCode.RequestTimeout);
                    return;
                }
                // The type of the pushed content replaces the default Content-Type.
                headers.ContentType = content.ContentType;
                bool sendResult = session.SendResponse(HttpStatusCode.OK, headers, content.Content);
                // The callback receives the item and whether SendResponse succeeded.
                if (content.Completed != null && content.Completed != PushedContent.EmptyCompletedHandler)
                {
                    content.Completed(content, sendResult);
                }               
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
