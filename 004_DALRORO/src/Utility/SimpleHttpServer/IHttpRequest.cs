/*
 * Read-only view of a request: URL, parameters, headers and raw body bytes.
 */
namespace DALRORO.Utility.SimpleHttpServer
{
	public interface IHttpRequest
	{
		string Url { get; }

		UrlParams Params { get; }

		IRequestHeaders Headers { get; }

		byte[] MessageBody { get; }

	}
}
