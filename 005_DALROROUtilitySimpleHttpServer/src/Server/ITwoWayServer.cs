using DALRORO.Utility.SimpleHttpServer.Helpers;

namespace DALRORO.Utility.SimpleHttpServer.Server
{
    /// <summary>
    /// HTTP server that hands pushed content to the clients that wait on a URL.
    /// </summary>
    internal interface ITwoWayServer
    {
        /// <summary>
        /// Milliseconds a request for a pushed URL waits before getting 408.
        /// </summary>
        int PushTimeout { get; set; }

        /// <summary>
        /// From now on requests to url wait for pushed content.
        /// </summary>
        void StartPush(string url);

        void Push(string url, string contentType, byte[] content);

        void Push(string url, string contentType, byte[] content, PushCompletedHandler completed, object context);
    }
}
