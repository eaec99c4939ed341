/*
 * Reply operations on a session; each overload returns a bool, which TwoWayServer passes to push
 * completion handlers.
 */
using System.Net;

namespace DALRORO.Utility.SimpleHttpServer
{
	public interface IHttpSession
	{
		bool SendResponse(HttpStatusCode status);

		bool SendResponse(HttpStatusCode status, string message);

		bool SendResponse(HttpStatusCode status, IResponseHeaders headers, byte[] content);
	}
}
