using System.Net;

namespace DALRORO.Utility.SimpleHttpServer.Server
{
    /// <summary>
    /// One client connection; it serves requests one after another until the client closes.
    /// </summary>
    internal interface IHttpSession
    {
        bool IsConnected { get; }

        /// <summary>
        /// Each overload returns whether the response was sent.
        /// </summary>
        bool SendResponse(HttpStatusCode status);

        bool SendResponse(HttpStatusCode status, IResponseHeaders headers, byte[] content);
    }
}
