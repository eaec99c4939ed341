/*
 * Holds the call count and summed elapsed ticks charged to one calling method, formats them as XML
 * attributes, and orders callers by elapsed time.
 */
using DALRORO.Profiler.Common;

namespace DALRORO.Profiler
{
  internal class MethodCaller
  {
    public long Calls;
    public int Elapsed;
    public readonly MethodInfo Caller;
    
    public MethodCaller(MethodInfo caller)
    {
      Caller = caller;
      Calls = 0;
      Elapsed = 0;
    }

    public string FormatStatusAttr(MethodInfo method)
    {
      return string.Format(
          "calls='{0}' totaltime='{1}' {2}", Calls, Elapsed, method.XMLAttrID);
    }

    /// <summary>
    /// Compares callers - descending by elapsed
    /// </summary>
    public static int CompareByElapsed(MethodCaller c1, MethodCaller c2)
    {
      // The arguments are reversed so that Array.Sort puts the largest Elapsed first.
      return c2.Elapsed.CompareTo(c1.Elapsed);
    }
  }
}
