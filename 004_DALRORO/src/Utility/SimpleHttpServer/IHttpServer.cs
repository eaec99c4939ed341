/*
 * Server contract: start with a handler on a port, stop it, and read its state.
 */
namespace DALRORO.Utility.SimpleHttpServer
{
	public interface IHttpServer
	{
		void Start(IHttpServerHandler handler, int listenPort);

		void Stop(bool async);

		void Stop();

		bool IsRunning { get; set; }

		int OpenSessionCount { get; }
	}
}
