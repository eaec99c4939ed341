/*
 * Extends the request handler contract with two Push overloads, one taking a completion callback
 * and caller context.
 */
namespace DALRORO.Utility.SimpleHttpTwoWayServer
{
	public interface IHttpTwoWayServerHandler : SimpleHttpServer.IHttpServerHandler
	{
		void Push(string url, string contentType, byte[] content);

		void Push(string url, string contentType, byte[] content, PushCompletedHandler completed, object context);
	}
}
