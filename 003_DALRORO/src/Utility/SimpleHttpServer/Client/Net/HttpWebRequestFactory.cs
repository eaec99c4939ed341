/*
 * Creates IHttpWebRequest wrappers around the platform's HttpWebRequest for a given URL.
 */
namespace DALRORO.Utility.SimpleHttpServer.Client.Net
{
  using System.Net;

  internal static class HttpWebRequestFactory
  {
    public static IHttpWebRequest Create(string url)
    {
      return new HttpWebRequestWrapper(WebRequest.Create(url) as HttpWebRequest);
    }
  }
}
