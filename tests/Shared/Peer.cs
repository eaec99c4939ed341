extern alias peer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using DALRORO.Profiler;
using peer::DALRORO.Utility.SimpleHttpServer;
using peer::DALRORO.Utility.SimpleHttpServer.Common;
using peer::DALRORO.Utility.SimpleHttpServer.Server;

namespace DALRORO.Tests
{
    /// <summary>
    /// The desktop side of the 002/003 runtimes: 005's TwoWayServer on the port injected as
    /// s_ServerControlPort, pushing commands to /observe-profiler and recording the bodies posted
    /// to /request-to-profiler.
    /// </summary>
    class Peer : IHttpTwoWayServerHandler
    {
        public static readonly Peer Instance = new Peer();

        /// <summary>
        /// The peer listens before any test lets the runtime start its client.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Start()
        {
            Instance.m_server.StartPush("/observe-profiler");
        }
        readonly peer::DALRORO.Utility.SimpleHttpServer.TwoWayServer.TwoWayServer m_server = new peer::DALRORO.Utility.SimpleHttpServer.TwoWayServer.TwoWayServer();
        readonly List<string> m_posted = new List<string>();

        Peer()
        {
            // Long polls end within 2 s, so a stopped client's poll frees its connection soon
            // (the 003 client shares two connections per server between polls and posts).
            m_server.PushTimeout = 2000;
            m_server.Start(this, RuntimeConfig.Instance.ServerControlPort);
        }

        public string[] Posted()
        {
            lock (m_posted)
                return m_posted.ToArray();
        }

        /// <summary>
        /// Waits for a body posted after the given count that contains text.
        /// </summary>
        public string WaitForPost(string text, int after = 0)
        {
            string found = null;
            Calls.WaitFor(() => (found = Posted().Skip(after).FirstOrDefault(p => p.Contains(text))) != null);
            return found;
        }

        /// <summary>
        /// Pushes a command until the runtime answers with a post containing text: a push reaches
        /// only clients already waiting on the URL.
        /// </summary>
        public string Command(string command, string text)
        {
            for (int i = 0; ; i++)
            {
                int before = Posted().Length;
                m_server.Push("/observe-profiler", "text/xml", Encoding.UTF8.GetBytes(command));
                try
                {
                    return WaitForPost(text, before);
                }
                catch (Exception) when (i < 5)
                {
                }
            }
        }

        /// <summary>
        /// What the MessageBox stand-in and others write to standard error while action runs.
        /// </summary>
        public static string StandardError(Action<StringWriter> action)
        {
            StringWriter error = new StringWriter();
            TextWriter original = Console.Error;
            Console.SetError(TextWriter.Synchronized(error));
            try
            {
                action(error);
            }
            finally
            {
                Console.SetError(original);
            }
            return error.ToString();
        }

        public static XDocument Snapshot(bool clear)
        {
            string name = "test-" + Guid.NewGuid() + ".eqlog";
            Runtime.TakeProfileSnapshot(name, clear);
            return XDocument.Parse(Instance.WaitForPost("<filename>" + name + "</filename>"));
        }

        public void OnHttpServerStart(bool ok, string message) { }
        public void OnHttpServerStop(string message) { }
        public void OnHttpServerError(string message) { }
        public void OnHttpSessionStart(IHttpSession session) { }
        public void OnHttpSessionStop(IHttpSession session) { }

        public void OnHttpSessionRequest(IHttpSession session, IHttpRequest request, IResponseHeaders headers)
        {
            lock (m_posted)
                m_posted.Add(Encoding.UTF8.GetString(request.MessageBody));
            session.SendResponse(HttpStatusCode.OK);
        }
    }
}
