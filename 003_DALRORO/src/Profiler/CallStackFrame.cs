/*
 * One per-thread stack entry: a method, its start tick and a child elapsed counter.
 */
namespace DALRORO.Profiler
{
  internal class CallStackFrame
  {
    public MethodInfo Method;

    public int StartTick;

    public int ChildElapsed;

    public CallStackFrame()
    {
    }
  }
}
