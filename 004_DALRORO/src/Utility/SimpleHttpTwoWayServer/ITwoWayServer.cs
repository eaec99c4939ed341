/*
 * Extends IHttpServer with a start that takes a two-way handler, two Push overloads and a
 * PushTimeout setting used when waiting for pushed content.
 */
using DALRORO.Utility.SimpleHttpServer;

namespace DALRORO.Utility.SimpleHttpTwoWayServer
{
	public interface ITwoWayServer : IHttpServer
	{
		void Start(IHttpTwoWayServerHandler handler, int listenPort);

		int PushTimeout { get; set; }

		void Push(string url, string contentType, byte[] content);

		void Push(string url, string contentType, byte[] content, PushCompletedHandler completed, object context);
	}
}
