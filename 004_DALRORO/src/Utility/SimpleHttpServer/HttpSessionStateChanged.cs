/*
 * Internal callback reporting a session and whether it is running.
 */
namespace DALRORO.Utility.SimpleHttpServer
{
	internal delegate void HttpSessionStateChanged(IHttpSession session, bool isRunning);
}
