/*
 * Trace is 0 and Off is 4, so Off compares above every other level.
 */
namespace DALRORO.Utility.Logging
{
	public enum LogLevel
	{
		Trace,
		Info,
		Warning,
		Error,
		Off
	}
}
