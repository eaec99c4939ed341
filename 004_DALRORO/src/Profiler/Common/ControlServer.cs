/*
 * Serves the profiler's remote control channel over a two-way HTTP server. Start reads the port
 * from RuntimeConfig and hands this object to the server as the handler for its lifecycle and
 * request callbacks. Incoming "/takesnapshot" and "/clearcounters" requests are routed to Runtime.
 * Runtime in turn calls PushSnapshot with the finished report, carrying a SnapshotContext so that
 * its push-completion callback can find the report file and the caller's handler. PushMessage and
 * PushSnapshot both send UTF-8 text to the "/observe" url.
 */
using System;
using System.Net;
using System.Text;

using DALRORO.Profiler.Config;
using DALRORO.Utility;
using DALRORO.Utility.Logging;
using DALRORO.Utility.SimpleHttpServer;
using DALRORO.Utility.SimpleHttpTwoWayServer;

namespace DALRORO.Profiler.Common
{
    /// <summary>
    /// Travels as the push context object from Runtime.TakeProfileSnapshot to its push-completion
    /// callback. That callback reads Filename to locate the report file and invokes
    /// SnapshotCompleted, when set, with that filename.
    /// </summary>
    class SnapshotContext
    {
        string m_Filename;
        SnapshotCompletedHandler m_SnapshotCompleted;

        public string Filename
        {
            get { return m_Filename; }
            set { m_Filename = value; }
        }
        public SnapshotCompletedHandler SnapshotCompleted
        {
            get { return m_SnapshotCompleted; }
            set { m_SnapshotCompleted = value; }
        }
    }
    class ControlServer : IHttpTwoWayServerHandler, IHttpServerHandler
    {
        static Logger s_Log = LogManager.Instance.CreateLogger("ControlServer");

        readonly ITwoWayServer m_server = new TwoWayServer();
        
        public void Start()
        {
            // Start http server
            int port = RuntimeConfig.Instance.RuntimeControlPort;

            s_Log.Info("Start, port={0}", port);
            m_server.Start(this, port);
        }
        public void Stop()
        {
            s_Log.Info("Stop");
            m_server.Stop();
        }

        public bool IsRunning
        {
            get { return m_server.IsRunning; }
        }
        public int OpenSessionCount
        {
            get { return m_server.OpenSessionCount; }
        }

        /// <summary>
        /// Push a snapshot to all connected clients
        /// </summary>
        public void PushSnapshot(string xml, PushCompletedHandler completedHandler, SnapshotContext context)
        {
            byte[] content = Encoding.UTF8.GetBytes(xml);
            Push("/observe", "text/plain; charset=\"utf-8\"", content, completedHandler, context);
        }
        /// <summary>
        /// Push a message to all connected clients
        /// </summary>
        public void PushMessage(LogLevel level, String message)
        {
            // A level outside the four cases leaves the type empty, producing type=''.
            string type = String.Empty;
            switch (level)
            {
                case LogLevel.Trace:
                    type = "trace";
                    break;
                case LogLevel.Info:
                    type = "info";
                    break;
                case LogLevel.Warning:
                    type = "warning";
                    break;
                case LogLevel.Error:
                    type = "error";
                    break;
            }
            string data = ContentHelper.EscapeXml(message);
            string xml = String.Format("<message type='{0}'>{1}</message>", type, data);
            
            byte[] content = Encoding.UTF8.GetBytes(xml);
            // Sent through the overload without a completion callback, so the outcome of this push
            // is not reported back to this method.
            Push("/observe", "text/plain; charset=\"utf-8\"", content);
        }

        #region IHttpTwoWayServerHandler Members

        public void OnHttpServerStart(Boolean ok, string message)
        {
            if (ok)
            {
                s_Log.Info(message);
                return;
            }
            s_Log.Error(message);
        }

        public void OnHttpServerStop(string message)
        {
            s_Log.Info(message);
        }

        public void OnHttpServerError(string message)
        {
            s_Log.Error(message);
        }

        public void OnHttpServerRequest(IHttpSession session, IHttpRequest req, IResponseHeaders headers)
        {
            s_Log.Info("Request begin: url={0}", req.Url);
            switch (req.Url)
            {
                case "/takesnapshot":
                    string filename = Private.GenerateUniqueReportFilename();

                    // Clearing is the default: it is turned off only by a "clear" parameter whose
                    // lower-cased value is exactly "false". So "clear=FALSE" keeps the counters,
                    // while "clear=no" or a missing parameter clears them.
                    bool clear = !req.Params.ContainsKey("clear") || req.Params["clear"].ToLower() != "false";

                    // Runs synchronously with origin "remote" and no completion handler, so the OK
                    // below is sent only after the report has been written; an exception from the
                    // snapshot leaves this method before any response is sent.
                    Runtime.TakeProfileSnapshot(filename, clear, "remote", null);
                    session.SendResponse(HttpStatusCode.OK);
                    break;
                case "/clearcounters":
                    Runtime.ClearProfileSnapshot();
                    session.SendResponse(HttpStatusCode.OK);
                    break;
                // Any other url gets 400 Bad Request without touching profiling state.
                default:
                    session.SendResponse(HttpStatusCode.BadRequest);
                    break;
            }
            s_Log.Info("Request done");
        }

        #endregion

		public void Push(string url, string contentType, byte[] content)
		{
			m_server.Push(url, contentType, content);
		}
        public void Push(string url, string contentType, byte[] content,
            PushCompletedHandler completed, object context)
        {
            m_server.Push(url, contentType, content, completed, context);
        }

    }
}
