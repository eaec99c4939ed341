/*
 * Skip is 0, so a default-initialized setting chooses Skip.
 */
namespace DALRORO.Profiler.Config
{
	public enum SigningAction
	{
		Skip,
		Sign,
		Strip
	}
}
