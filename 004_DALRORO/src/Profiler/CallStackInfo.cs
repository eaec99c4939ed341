/*
 * Value type pairing a MethodInfo with an integer Tick; assignment copies both fields.
 */
namespace DALRORO.Profiler
{
	internal struct CallStackInfo
	{
		public MethodInfo Method;
		public int Tick;
	}
}
