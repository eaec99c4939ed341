/*
 * Hands out request objects behind the IHttpWebRequest interface, each built from one URL string.
 */
namespace DALRORO.Utility.SimpleHttpServer.Client.Net
{
	internal static class HttpWebRequestFactory
	{
		public static IHttpWebRequest Create(string url)
		{
			return new SimpleHttpWebRequest(url);
		}
	}
}
