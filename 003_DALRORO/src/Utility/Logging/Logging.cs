/*
 * Log severities rise from Trace at zero up to Off; a handler receives the level and the message.
 */
namespace DALRORO.Utility.Logging
{
	enum LogLevel
	{
		Trace = 0,
		Info,
		Warning,
		Error,
		Off
	}

	delegate void LogEventHandler(LogLevel level,
		string message);
}
