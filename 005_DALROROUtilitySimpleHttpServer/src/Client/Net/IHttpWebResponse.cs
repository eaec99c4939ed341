using System;
using System.IO;
using System.Net;

namespace DALRORO.Utility.SimpleHttpServer.Client.Net
{
    /// <summary>
    /// The part of a web response the HTTP client uses.
    /// </summary>
    internal interface IHttpWebResponse : IDisposable
    {
        long ContentLength { get; set; }

        HttpStatusCode StatusCode { get; }

        WebHeaderCollection Headers { get; }

        Stream GetResponseStream();
    }
}
