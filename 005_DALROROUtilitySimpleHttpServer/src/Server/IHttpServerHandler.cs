using DALRORO.Utility.SimpleHttpServer.Common;

namespace DALRORO.Utility.SimpleHttpServer.Server
{
    /// <summary>
    /// Callbacks the server raises on start, stop and error, and for each session and request.
    /// </summary>
    internal interface IHttpServerHandler
    {
        void OnHttpServerStart(bool ok, string message);

        void OnHttpServerStop(string message);

        void OnHttpServerError(string message);

        void OnHttpSessionStart(IHttpSession session);

        void OnHttpSessionStop(IHttpSession session);

        /// <summary>
        /// Called on the session's thread; the handler answers with one of the session's SendResponse calls.
        /// </summary>
        void OnHttpSessionRequest(IHttpSession session, IHttpRequest request, IResponseHeaders headers);
    }
}
