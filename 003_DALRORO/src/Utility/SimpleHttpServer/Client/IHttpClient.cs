/*
 * Declares a synchronous HTTP client: GET and POST to a host and port return the status code, and
 * overloads also hand back the response headers and body bytes.
 */
using DALRORO.Utility.SimpleHttpServer.Common;
using System.Net;

namespace DALRORO.Utility.SimpleHttpServer.Client
{
	interface IHttpClient
	{
		int RequestTimeout { get; set; }
		bool KeepAlive { get; set; }

		HttpStatusCode Get(
			HttpAddress addr,
			string url);
		
		HttpStatusCode Get(
			HttpAddress addr,
			string url,
			out WebHeaderCollection headers,
			out byte[] content);

		HttpStatusCode Post(
			HttpAddress addr,
			string url,
			byte[] requestContent);

		HttpStatusCode Post(
			HttpAddress addr,
			string url,
			byte[] requestContent,
			out WebHeaderCollection headers,
			out byte[] content);
	}
}
