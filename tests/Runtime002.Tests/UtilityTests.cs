/*
 * Checks that observing a URL again on the two-way client leaves exactly one worker polling it. A
 * counting handler tallies server sessions while the client observes, drops and re-observes one
 * push URL, and a single push answers both waiting requests. The server type comes from the
 * assembly aliased peer, so its fully qualified names do not clash with the same namespaces
 * elsewhere.
 */
extern alias peer;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DALRORO.Utility.SimpleHttpServer.Common;
using DALRORO.Utility.SimpleHttpServer.TwoWayClient;
using Xunit;

namespace DALRORO.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void UrlObservedAgainIsPolledOnce()
        {
            // Binding port 0 makes the OS pick a free port; the listener is stopped right away so
            // the server can take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            peer::DALRORO.Utility.SimpleHttpServer.TwoWayServer.TwoWayServer server = new peer::DALRORO.Utility.SimpleHttpServer.TwoWayServer.TwoWayServer();
            SessionCounter sessions = new SessionCounter();
            server.Start(sessions, port);
            server.StartPush("/observe");
            TwoWayClient client = new TwoWayClient();
            int answers = 0;
            client.ObserveUrlEvent += (sender, e) => { if (e is ObserveUrlOKEventArgs) Interlocked.Increment(ref answers); };
            try
            {
                client.Address = new HttpAddress("127.0.0.1", port);
                client.AddUrlObserver("/observe");
                // Started counts OnHttpSessionStart calls; 1 means the first observer's request
                // has reached the server.
                Calls.WaitFor(() => sessions.Started == 1);
                // The first worker still waits on its request when the URL is observed again.
                client.RemoveUrlObserver("/observe");
                client.AddUrlObserver("/observe");
                Calls.WaitFor(() => sessions.Started == 2);
                // Gives the second request time to wait at the server before the push, so the push
                // answers both.
                Thread.Sleep(300);
                server.Push("/observe", "text/xml", Encoding.UTF8.GetBytes("<takesnapshot/>"));
                Calls.WaitFor(() => answers == 2);
                // Only the second worker polls again.
                Thread.Sleep(1000);
                // Sessions: 1 is the first observer, 2 the re-observer, 3 the second worker's next
                // poll; a repoll by the removed worker would make it 4.
                Assert.Equal(3, sessions.Started);
            }
            finally
            {
                client.Address = null;
                server.Stop();
            }
        }

        class SessionCounter : peer::DALRORO.Utility.SimpleHttpServer.Server.IHttpTwoWayServerHandler
        {
            public int Started;
            public void OnHttpServerStart(bool ok, string message) { }
            public void OnHttpServerStop(string message) { }
            public void OnHttpServerError(string message) { }
            public void OnHttpSessionStart(peer::DALRORO.Utility.SimpleHttpServer.Server.IHttpSession session) { Interlocked.Increment(ref Started); }
            public void OnHttpSessionStop(peer::DALRORO.Utility.SimpleHttpServer.Server.IHttpSession session) { }
            public void OnHttpSessionRequest(peer::DALRORO.Utility.SimpleHttpServer.Server.IHttpSession session, peer::DALRORO.Utility.SimpleHttpServer.Common.IHttpRequest request, peer::DALRORO.Utility.SimpleHttpServer.IResponseHeaders headers) { }
        }
    }
}
