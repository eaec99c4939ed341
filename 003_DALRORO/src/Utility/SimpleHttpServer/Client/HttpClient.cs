/*
 * Sends GET or POST requests to a host and port given as an HttpAddress, and returns the status
 * code with the response headers and body. Both verbs go through PerformHttpRequest. It builds the
 * URL, sets the timeout, method and keep-alive on a request from HttpWebRequestFactory, writes any
 * body, and reads the whole response.
 */
namespace DALRORO.Utility.SimpleHttpServer.Client
{
  using System;
  using System.IO;
  using System.Net;
  using DALRORO.Utility.SimpleHttpServer.Client.Net;
  using DALRORO.Utility.SimpleHttpServer.Common;

  internal class HttpClient : IHttpClient
  {
    /// <summary>
    /// This is passed on as the request's Timeout. The request wrapper uses that value as its wait
    /// in milliseconds for each asynchronous step.
    /// </summary>
    const int s_defaultRequestTimeout = 5000;
    const bool s_defaultKeepAlive = true;

    public HttpClient()
    {
      RequestTimeout = s_defaultRequestTimeout;
      KeepAlive = s_defaultKeepAlive;
    }

    public int RequestTimeout
    {
      get;
      set;
    }

    public bool KeepAlive
    {
      get;
      set;
    }

    public HttpStatusCode Get(HttpAddress addr, string url)
    {
      WebHeaderCollection headers;
      byte[] content;
      // This overload discards the headers and content and keeps only the status code.
      return Get(addr, url, out headers, out content);
    }

    public HttpStatusCode Get(HttpAddress addr, string url, out WebHeaderCollection headers, out byte[] content)
    {
      return PerformHttpRequest(addr, url, @"GET", null, out headers, out content);
    }

    public HttpStatusCode Post(HttpAddress addr, string url, byte[] requestContent)
    {
      WebHeaderCollection headers;
      byte[] content;
      return Post(addr, url, requestContent, out headers, out content);
    }

    public HttpStatusCode Post(HttpAddress addr, string url, byte[] requestContent, out WebHeaderCollection headers, out byte[] content)
    {
      return PerformHttpRequest(addr, url, @"POST", requestContent, out headers, out content);
    }

    private HttpStatusCode PerformHttpRequest(HttpAddress addr, string url, string method, byte[] requestContent, out WebHeaderCollection headers, out byte[] content)
    {
      var fullPath = string.Format(@"http://{0}:{1}{2}", addr.Host, addr.Port, url);

      try
      {
        var request = HttpWebRequestFactory.Create(fullPath);
        request.Timeout = RequestTimeout;
        request.Method = method;
        request.KeepAlive = KeepAlive;

        // A null body, as every GET passes, sends no request stream and no ContentLength.
        if (requestContent != null)
        {
          request.ContentLength = requestContent.Length;
          using (var writer = new BinaryWriter(request.GetRequestStream()))
          {
            writer.Write(requestContent);
          }
        }

        using (var response = request.GetResponse())
        {
          headers = response.Headers;
          using (var reader = new BinaryReader(response.GetResponseStream()))
          {
            // The cast assumes a Content-Length that fits in an int; a response without one
            // (-1, as when chunked) is read to its end.
            if (response.ContentLength < 0)
            {
              var body = new MemoryStream();
              reader.BaseStream.CopyTo(body);
              content = body.ToArray();
            }
            else
              content = reader.ReadBytes((int)response.ContentLength);
          }

          return response.StatusCode;
        }
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }
  }
}
