/*
 * Runs a TCP server bound to loopback. Start opens the listener and hands it to a background
 * accept thread, which wraps each accepted socket in a self-running HttpSession. Sessions leave
 * the list through OnSessionEnded. m_listener serves both as the running flag and as the accept
 * thread's stop signal, and the lock on this guards it and the session list.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DALRORO.Utility.SimpleHttpServer.Server
{
    /// <summary>
    /// Listens on a loopback port and serves each client on its own HttpSession, reporting server
    /// and session events to the handler.
    /// </summary>
    internal class HttpServer
    {
        private IHttpServerHandler m_handler;
        private TcpListener m_listener;
        private readonly List<HttpSession> m_sessions = new List<HttpSession>();

        public bool IsRunning
        {
            get { return m_listener != null; }
        }

        /// <summary>
        /// Starts listening; the handler learns the outcome through OnHttpServerStart.
        /// </summary>
        public void Start(IHttpServerHandler handler, int listenPort)
        {
            TcpListener listener;
            lock (this)
            {
                // A second Start while running is refused and reported to the new handler, and the
                // current handler stays in place.
                if (IsRunning)
                {
                    handler.OnHttpServerStart(false, "Server already running");
                    return;
                }
                try
                {
                    listener = new TcpListener(IPAddress.Loopback, listenPort);
                    listener.Start();
                }
                catch (Exception e)
                {
                    handler.OnHttpServerStart(false, "Server failed to start: " + e.Message);
                    return;
                }
                m_handler = handler;
                m_listener = listener;
            }
            // The thread gets its own listener reference. After a Stop and a new Start, the old
            // thread sees m_listener differ and exits.
            new Thread(AcceptThreadEntry) { IsBackground = true }.Start(listener);
            // This is reported after the accept thread has started, so a client may connect before
            // the handler hears of the start.
            handler.OnHttpServerStart(true, "Server started listening on port " + listenPort);
        }

        /// <summary>
        /// Accepts clients until this listener is stopped.
        /// </summary>
        private void AcceptThreadEntry(object state)
        {
            TcpListener listener = (TcpListener)state;
            IHttpServerHandler handler = m_handler;
            // The loop ends once Stop clears the field or another Start replaces it. AcceptSocket
            // throwing on the stopped listener is what lets the thread reach this test.
            while (m_listener == listener)
            {
                try
                {
                    Socket socket = listener.AcceptSocket();
                    lock (this)
                    {
                        m_sessions.Add(new HttpSession(handler, socket, OnSessionEnded));
                    }
                }
                catch (Exception e)
                {
                    // Accept failures after Stop are expected and stay silent. Other failures are
                    // reported and the loop tries again.
                    if (m_listener == listener)
                    {
                        handler.OnHttpServerError("Server failed to listen for clients: " + e.Message);
                    }
                }
            }
        }

        private void OnSessionEnded(HttpSession session)
        {
            lock (this)
            {
                // This runs on the ending session's thread, so it takes the same lock the accept
                // thread uses when adding.
                m_sessions.Remove(session);
            }
        }

        /// <summary>
        /// Stops listening for clients and closes open connections.
        /// </summary>
        public void Stop()
        {
            IHttpServerHandler handler;
            HttpSession[] sessions;
            lock (this)
            {
                if (!IsRunning)
                {
                    return;
                }
                // Cleared before the listener stops, so its failing accept is not reported.
                TcpListener listener = m_listener;
                m_listener = null;
                listener.Stop();
                handler = m_handler;
                m_handler = null;
                // The sessions are copied so they can be closed outside the lock. Each ending
                // session calls OnSessionEnded, which takes this lock.
                sessions = m_sessions.ToArray();
            }
            foreach (HttpSession session in sessions)
            {
                session.Close();
            }
            handler.OnHttpServerStop("Server stopped");
        }
    }
}
