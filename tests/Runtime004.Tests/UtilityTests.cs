/*
 * Checks the runtime-004 BlockingQueue with the shared ordering stress, and the two-way HTTP
 * server's answer to a URL pushed with no completion callback.
 */
using System.Text;
using DALRORO.Utility;
using DALRORO.Utility.SimpleHttpServer;
using DALRORO.Utility.SimpleHttpTwoWayServer;
using Xunit;

namespace DALRORO.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void BlockingQueueHandsOverEveryItemInOrder()
        {
            QueueStress.ItemsArriveInOrder(() => new BlockingQueue<object>(), (queue, item) => queue.Enqueue(item), (queue, timeout) => queue.Dequeue(timeout));
        }

        [Fact]
        public void PushWithoutCompletionCallbackIsAnsweredOnce()
        {
            TwoWayServer server = new TwoWayServer();
            // Port 39472 keeps this server apart from the control server that Calls.Http reaches
            // on 39471 by default.
            server.Start(new Unhandled(), 39472);
            try
            {
                Calls.WaitFor(() => server.IsRunning);
                // Null callback and context: the push must still be served, as a GET afterwards
                // returns its body.
                server.Push("/pushed", "text/plain", Encoding.UTF8.GetBytes("pushed"), null, null);
                string[] response = Calls.Http("GET /pushed HTTP/1.1", 39472);
                Assert.Equal("HTTP/1.1 200 OK", response[0]);
                Assert.Equal("pushed", response[1]);
            }
            finally
            {
                server.Stop(false);
            }
        }

        /// <summary>
        /// No-op handler; the test needs only a handler to start the server with.
        /// </summary>
        class Unhandled : IHttpTwoWayServerHandler
        {
            public void OnHttpServerStart(bool ok, string message) { }
            public void OnHttpServerStop(string message) { }
            public void OnHttpServerError(string message) { }
            public void OnHttpServerRequest(IHttpSession session, IHttpRequest request, IResponseHeaders headers) { }
            public void Push(string url, string contentType, byte[] content) { }
            public void Push(string url, string contentType, byte[] content, PushCompletedHandler completed, object context) { }
        }
    }
}
