/*
 * Callbacks a server makes on start, stop and error, and for each request, which gets the session
 * to reply on.
 */
namespace DALRORO.Utility.SimpleHttpServer
{
	public interface IHttpServerHandler
	{
		void OnHttpServerStart(bool ok, string message);

		void OnHttpServerStop(string message);

		void OnHttpServerError(string message);

		void OnHttpServerRequest(IHttpSession session, IHttpRequest request, IResponseHeaders headers);
	}
}
