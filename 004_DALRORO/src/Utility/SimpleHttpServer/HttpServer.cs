using System;
using System.Net;
using System.Net.Sockets;
using DALRORO.Utility.Logging;
using System.Threading;

namespace DALRORO.Utility.SimpleHttpServer
{
    public class HttpServer : IHttpServer
    {
		private const int s_AcceptSocketWait = 1000; // [ms] wait time for AcceptSocket to complete
		private static Logger s_logger = LogManager.Instance.CreateLogger("HttpServer", LogLevel.Warning);
		private IHttpServerHandler m_handler;
        private int m_listenPort;
        private TcpListener m_server;

        // Track sessions for monitoring
        private int m_OpenSessionCount;

		#region IHttpServer Members
		// ------------------------------------------------------------------------
		/// <summary>
		/// start listening for clients
		/// </summary>
		public void Start(IHttpServerHandler handler, int listenPort)
        {
            // A handler can be set only once; Stop clears it, so Start may then be called again.
            if (m_handler != null)
                throw new Exception("HttpServer.Start: handler already set");

            m_handler = new HttpServerHandlerWrapper(handler); // service that know the Start & Stop on handler is wanted
            m_listenPort = listenPort;
            // Returns before the listener is open; success or failure is reported through
            // OnHttpServerStart.
            ThreadPoolHelper.StartThread(StartThreadEntry, null); // start normal except for ThreadPool issue
        }

        // ------------------------------------------------------------------------
        /// <summary>
        /// Started with a queued thread/worker thread
        /// </summary>
        private void StartThreadEntry(object o)
        {
            // The lock keeps start and stop from overlapping; the accept loop runs outside it, so
            // Stop can take the lock while accept blocks.
            lock (this)
            {
                if (IsRunning)
                {
                    m_handler.OnHttpServerStart(false, "Server already running");
                    return;
                }

                try
                {
					m_server = new TcpListener(IPAddress.Any, m_listenPort);
					m_server.Start();

                    IsRunning = true;
                    m_handler.OnHttpServerStart(true, "Server started listening on port " + m_listenPort);
                }
                catch (Exception e)
                {
					s_logger.Exception("StartThreadEntry, TcpListener", e);
                    m_handler.OnHttpServerStart(false, "Server failed to start: " + e.Message);
                }
            }

            // Accept client connection, wait for clients
            while (IsRunning)
            {
                try
                {
					// Blocks until a client connects; stopping the listener ends the wait by
					// making this throw.
					Socket clientSocket = m_server.AcceptSocket();
		            if (clientSocket.Connected)
                    {
						// The session queues its own pool work item in its constructor, so no
						// reference is kept here.
						new HttpSession(m_handler, clientSocket, OnHttpSessionStateChanged);
		            }
		            else
	                {
	                    Thread.Sleep(s_AcceptSocketWait);
	                }
                }
                catch (Exception e)
                {
                    // After Stop, IsRunning is false and the accept failure is expected, so it is
                    // not reported.
                    if (IsRunning)
                    {
                        s_logger.Exception("StartThreadEntry, Accept", e);
                        m_handler.OnHttpServerError("Server failed to listen for clients: " + e.Message);
                    }
                }
            }
        }

        private void OnHttpSessionStateChanged(IHttpSession session, bool isRunning)
        {
			// Sessions call this at their start and end on pool threads; Interlocked keeps the
			// count consistent.
			if (isRunning)
				System.Threading.Interlocked.Increment(ref m_OpenSessionCount);
			else
				System.Threading.Interlocked.Decrement(ref m_OpenSessionCount);
		}

		
        public int OpenSessionCount { get { return m_OpenSessionCount; } }


		private bool m_IsRunning;

        public bool IsRunning
        {
            get { return m_IsRunning; }
            set { m_IsRunning = value; }
        }

        // ------------------------------------------------------------------------
		public void Stop()
        {
            Stop(true);
        }

        /// <summary>
        /// Stop listening for clients and close open connections.
        /// </summary>
        /// <param name="async">
        /// If true return control immediately and do the stop action
        /// using a normal thread request.
        /// If false wait until the stop action is done before returning.
        /// Pay attention that additional requests must not be made while the
        /// stop action is running or exceptions might be thrown.
        /// </param>
        public void Stop(bool async)
        {
            if (async)
            {
                ThreadPoolHelper.StartThread(StopThreadEntry, null);
                return;
            }

            StopThreadEntry(null);
        }

        private void StopThreadEntry(object state)
        {
            lock (this)
            {
                // Released and cleared before the listener stops, so the failing accept leaves
                // its loop without calling the handler, and a new Start finds neither set.
                IHttpServerHandler handler = m_handler;
                m_handler = null;
                bool wasRunning = IsRunning;
                IsRunning = false;
                if (m_server != null)
                {
					try
					{
						m_server.Stop();
					}
					catch (Exception e)
					{
						s_logger.Warning("StopThreadEntry, Stop", e);
					}


					m_server = null;
                }

                // Only a running server reports a stop; a failed start or a repeated Stop stays
                // silent.
                if (wasRunning)
                {
                    handler.OnHttpServerStop("Server stopped");
                }
            }
        }

        #endregion
    }
}
