/*
 * Three choices; Skip is 0, the value of any unset field.
 */
namespace DALRORO.Profiler.Config
{
	public enum MethodAction
	{
		Skip,
		CallCount,
		Normal
	}
}
