/*
 * Exercises the two-way HTTP server by writing raw HTTP requests over TCP and reading each
 * response until the server closes the connection, while RecordingHandler logs the callbacks and
 * answers the requests that reach it. Each test gets its own server on a free loopback port with
 * /observe registered as the push URL, and Dispose stops it. The remaining tests cover the
 * blocking queue through QueueStress, the web request wrappers against the same server, and the
 * response parser fed in pieces by Feed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DALRORO.Utility.SimpleHttpServer;
using DALRORO.Utility.SimpleHttpServer.Client.Net;
using DALRORO.Utility.SimpleHttpServer.Common;
using DALRORO.Utility.SimpleHttpServer.Helpers;
using DALRORO.Utility.SimpleHttpServer.Server;
using Xunit;

namespace DALRORO.Tests
{
    /// <summary>
    /// Records what the server reports and answers the requests it gets 200, echoing the body
    /// and the query.
    /// </summary>
    class RecordingHandler : IHttpTwoWayServerHandler
    {
        readonly List<string> m_events = new List<string>();

        /// <summary>
        /// A copy: session threads keep recording while a test reads.
        /// </summary>
        public List<string> Events { get { lock (m_events) return new List<string>(m_events); } }

        /// <summary>
        /// Every callback records under the list's lock, since sessions call in from their own
        /// threads.
        /// </summary>
        void Record(string e) { lock (m_events) m_events.Add(e); }
        public void OnHttpServerStart(bool ok, string message) { Record("start " + ok); }
        public void OnHttpServerStop(string message) { Record("stop"); }
        public void OnHttpServerError(string message) { Record("error"); }
        public void OnHttpSessionStart(IHttpSession session) { Record("session start"); }
        public void OnHttpSessionStop(IHttpSession session) { Record("session stop"); }

        public void OnHttpSessionRequest(IHttpSession session, IHttpRequest request, IResponseHeaders headers)
        {
            // Params holds decoded values, so a=1%202 is recorded as 1 2.
            Record("request " + request.Url + " " + request.Params["a"]);
            // The query goes back still encoded in X-Query, and the body is echoed unchanged.
            headers["X-Query"] = request.Query;
            session.SendResponse(HttpStatusCode.OK, headers, request.MessageBody);
        }
    }

    public class TwoWayServerTests : IDisposable
    {
        readonly RecordingHandler m_handler = new RecordingHandler();
        readonly DALRORO.Utility.SimpleHttpServer.TwoWayServer.TwoWayServer m_server = new DALRORO.Utility.SimpleHttpServer.TwoWayServer.TwoWayServer();
        readonly int m_port;

        public TwoWayServerTests()
        {
            // Binding port 0 lets the system pick a free port, which is read and then released for
            // the server to take.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            m_port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            m_server.Start(m_handler, m_port);
            // Requests to /observe wait for a push or for the push timeout instead of reaching the
            // handler.
            m_server.StartPush("/observe");
        }

        public void Dispose()
        {
            m_server.Stop();
        }

        TcpClient Send(string request)
        {
            TcpClient client = new TcpClient("127.0.0.1", m_port);
            byte[] bytes = Encoding.ASCII.GetBytes(request);
            client.GetStream().Write(bytes, 0, bytes.Length);
            return client;
        }

        /// <summary>
        /// ReadToEnd returns only once the server closes the connection, so each request either
        /// asks for Connection: close or is one the server refuses or drops; the client is disposed
        /// afterwards.
        /// </summary>
        static string Receive(TcpClient client)
        {
            using (client)
            {
                return new StreamReader(client.GetStream()).ReadToEnd();
            }
        }

        [Fact]
        public void EveryWaitingSessionGetsEachPush()
        {
            TcpClient first = Send("GET /observe HTTP/1.1\r\nConnection: close\r\n\r\n");
            TcpClient second = Send("POST /observe HTTP/1.1\r\nConnection: close\r\nContent-Length: 0\r\n\r\n");
            // A push reaches only sessions already waiting, so both requests get half a second to
            // arrive first; GET and POST both count as waits.
            Thread.Sleep(500);
            List<bool> completed = new List<bool>();
            // The callback runs once per delivered session with its result, recorded under a lock.
            m_server.Push("/observe", "text/xml", Encoding.UTF8.GetBytes("<takesnapshot/>"), (content, ok) => { lock (completed) completed.Add(ok); }, null);
            foreach (string response in new[] { Receive(first), Receive(second) })
            {
                Assert.StartsWith("HTTP/1.1 200 OK\r\n", response);
                Assert.Contains("Content-Type:text/xml\r\n", response);
                Assert.EndsWith("\r\n\r\n<takesnapshot/>", response);
            }
            Assert.Equal(new[] { true, true }, completed);
            // Sessions report their stop after closing, which may come after the client's read.
            for (int i = 0; i < 50 && m_handler.Events.FindAll(e => e == "session stop").Count < 2; i++)
                Thread.Sleep(100);
            Assert.Equal(2, m_handler.Events.FindAll(e => e == "session stop").Count);
        }

        [Fact]
        public void PushedUrlTimesOutWith408()
        {
            // With 300 ms, an unanswered wait ends in a 408 instead of holding the read open.
            m_server.PushTimeout = 300;
            Assert.StartsWith("HTTP/1.1 408 RequestTimeout\r\n", Receive(Send("GET /observe HTTP/1.1\r\nConnection: close\r\n\r\n")));
        }

        [Fact]
        public void OtherUrlsReachTheHandlerAndBadRequestsAreRefused()
        {
            string response = Receive(Send("GET /other?a=1%202 HTTP/1.1\r\nConnection: close\r\n\r\n"));
            Assert.StartsWith("HTTP/1.1 200 OK\r\n", response);
            Assert.Contains("X-Query:a=1%202\r\n", response);
            Assert.Contains("request /other 1 2", m_handler.Events);
            // PUT is refused with 405; a parameter without a value, a repeated parameter and a
            // non-numeric Content-Length each get 400.
            Assert.StartsWith("HTTP/1.1 405 MethodNotAllowed\r\n", Receive(Send("PUT /other HTTP/1.1\r\n\r\n")));
            Assert.StartsWith("HTTP/1.1 400 BadRequest\r\n", Receive(Send("GET /other?a HTTP/1.1\r\n\r\n")));
            Assert.StartsWith("HTTP/1.1 400 BadRequest\r\n", Receive(Send("GET /other?a=1&a=2 HTTP/1.1\r\n\r\n")));
            Assert.StartsWith("HTTP/1.1 400 BadRequest\r\n", Receive(Send("POST /other HTTP/1.1\r\nContent-Length: x\r\n\r\n")));
            // Header names count in any letter case.
            Assert.EndsWith("\r\n\r\nbody", Receive(Send("POST /other?a=3 HTTP/1.1\r\nConnection: close\r\ncontent-length: 4\r\n\r\nbody")));
        }

        [Fact]
        public void BlockingQueueHandsOverEveryItemInOrder()
        {
            // The lambdas adapt BlockingQueue to the stress helper; each Dequeue waits up to 5000
            // ms.
            QueueStress.ItemsArriveInOrder(() => new BlockingQueue<object>(), (queue, item) => queue.Enqueue(item), (queue, timeout) => queue.Dequeue(timeout));
        }

        [Fact]
        public void StopClosesTheServerAndItsSessions()
        {
            // Without Connection: close this session stays waiting until Stop closes it, so the
            // read ends with nothing received.
            TcpClient waiting = Send("GET /observe HTTP/1.1\r\n\r\n");
            Thread.Sleep(300);
            m_server.Stop();
            Assert.False(m_server.IsRunning);
            Assert.Equal("", Receive(waiting));
            // Nothing listens on the port after Stop, so connecting fails.
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", m_port));
            // Only the first three events are fixed; later ones, such as the session's stop, are
            // not checked.
            Assert.Equal(new[] { "start True", "session start", "stop" }, m_handler.Events.GetRange(0, 3).ToArray());
        }

        [Fact]
        public void WebRequestWrappersGetAndPost()
        {
            IHttpWebRequest get = HttpWebRequestFactory.Create("http://127.0.0.1:" + m_port + "/other?a=3");
            using (IHttpWebResponse response = get.GetResponse())
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Equal("a=3", response.Headers["X-Query"]);
                // The handler echoes the GET's empty body, so the length is zero.
                Assert.Equal(0, response.ContentLength);
            }

            IHttpWebRequest post = HttpWebRequestFactory.Create("http://127.0.0.1:" + m_port + "/other?a=4");
            byte[] body = Encoding.UTF8.GetBytes("<report/>");
            post.Method = "POST";
            post.ContentLength = body.Length;
            post.GetRequestStream().Write(body, 0, body.Length);
            using (IHttpWebResponse response = post.GetResponse())
            {
                Assert.Equal("<report/>", new StreamReader(response.GetResponseStream()).ReadToEnd());
            }
        }

        /// <summary>
        /// Returns what OnDataReceived reports, true once the response is complete.
        /// </summary>
        static bool Feed(SimpleHttpWebResponse response, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            return response.OnDataReceived(bytes, 0, bytes.Length);
        }

        [Fact]
        public void SimpleResponseParsesPiecesAndRejectsBadStatusLine()
        {
            SimpleHttpWebResponse response = new SimpleHttpWebResponse();
            byte[] first = Encoding.ASCII.GetBytes("xxHTTP/1.1 404 NotFound\r\nContent-Le");
            // An offset of 2 skips the leading xx; the header name is split across chunks, so
            // nothing is complete yet.
            Assert.False(response.OnDataReceived(first, 2, first.Length - 2));
            Assert.False(Feed(response, "ngth: 5\r\nX-A: b\r\n\r\nhel"));
            // The body arrives as 3 and then 2 bytes, and completion comes with the fifth,
            // matching Content-Length: 5.
            Assert.True(Feed(response, "lo"));
            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
            Assert.Equal("b", response.Headers["X-A"]);
            Assert.Equal(5, response.ContentLength);
            // A 404 response throws WebException when its stream is asked for.
            Assert.Throws<WebException>(() => response.GetResponseStream());

            SimpleHttpWebResponse empty = new SimpleHttpWebResponse();
            // With no Content-Length the response completes at the blank line and holds an empty
            // body.
            Assert.True(Feed(empty, "HTTP/1.1 200 OK\r\n\r\n"));
            Assert.Equal(0, empty.GetResponseStream().Length);

            // An HTTP/1.0 status line is rejected.
            Assert.ThrowsAny<Exception>(() => Feed(new SimpleHttpWebResponse(), "HTTP/1.0 200 OK\r\n"));
        }
    }
}
