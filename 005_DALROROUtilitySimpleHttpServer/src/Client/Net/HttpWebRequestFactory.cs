/*
 * Wraps the request that WebRequest.Create makes for a URL behind IHttpWebRequest, so callers
 * depend only on that interface.
 */
using System.Net;
using System.IO;
using DALRORO.Utility.SimpleHttpServer.Helpers;

namespace DALRORO.Utility.SimpleHttpServer.Client.Net
{
    internal static class HttpWebRequestFactory
    {
        public static IHttpWebRequest Create(string url)
        {
            return new HttpWebRequestWrapper(WebRequest.Create(url) as HttpWebRequest);
        }
    }
}
