/*
 * Off is 0, so an unset value means logging is off.
 */
namespace DALRORO.Profiler.Config
{
	public enum RuntimeLogLevel
	{
		Off,
		Errors,
		All
	}
}
