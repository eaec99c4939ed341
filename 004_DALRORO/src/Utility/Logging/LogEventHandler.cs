/*
 * Callback signature receiving a LogLevel and the message text.
 */
namespace DALRORO.Utility.Logging
{
	public delegate void LogEventHandler(LogLevel level, string message);
}
