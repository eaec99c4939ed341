/*
 * Accumulates the call count and elapsed ticks one method received from one caller;
 * FormatStatusAttr renders them as XML attributes, and CompareByElapsed orders callers by elapsed,
 * largest first.
 */
namespace DALRORO.Profiler
{
  using System;

  internal class MethodCaller
  {
    public long Calls;

    public int Elapsed; // This is the total, including children

    public readonly MethodInfo Caller;

    public MethodCaller(MethodInfo caller)
    {
      Caller = caller;
      Calls = 0;
      Elapsed = 0;
    }

    public string FormatStatusAttr(MethodInfo method)
    {
      return string.Format("calls='{0}' totaltime='{1}' {2}", Calls, Elapsed, method.XMLAttrID);
    }

    public static int CompareByElapsed(MethodCaller c1, MethodCaller c2)
    {
      return c2.Elapsed.CompareTo(c1.Elapsed);
    }
  }
}
