using System.IO;

namespace DALRORO.Utility.SimpleHttpServer.Client.Net
{
    /// <summary>
    /// The part of a web request the HTTP client uses, so that it can run over the platform's
    /// request or over a plain socket.
    /// </summary>
    internal interface IHttpWebRequest
    {
        string Method { get; set; }

        long ContentLength { get; set; }

        /// <summary>
        /// Milliseconds to wait for the response.
        /// </summary>
        int Timeout { get; set; }

        bool KeepAlive { get; set; }

        Stream GetRequestStream();

        IHttpWebResponse GetResponse();
    }
}
