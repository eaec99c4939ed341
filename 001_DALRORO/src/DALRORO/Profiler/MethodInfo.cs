/*
 * Tracks profiling state for one method: per-caller counters keyed by the calling MethodInfo, the
 * thread stacks currently inside it, and min/max elapsed times. Counters are reset and written as
 * XML while holding a lock on the instance, and Total sums all callers into one MethodCaller. The
 * NoMethod and TotalMethod instances stand for the absent caller and the summed total.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DALRORO.Profiler;
using DALRORO.Profiler.Common;

namespace DALRORO.Profiler
{
  /// <summary>
  /// This class represents the current state of a method in a profiled application.
  /// </summary>
  internal class MethodInfo
  {
    private const int c_CallsDefaultCount = 5;

    /// <summary>
    /// These sentinels come from the private constructor, which leaves CalledBy and ActiveCalls
    /// null, so members that read those collections cannot be used on them.
    /// </summary>
    public static readonly MethodInfo NoMethod = new MethodInfo("[none]");
    public static readonly MethodInfo TotalMethod = new MethodInfo("[total]");
    public readonly string Name;
    public readonly string Parameters;
    public readonly int Handle;
    public bool HideAtRuntime;
    public readonly IDictionary<MethodInfo, MethodCaller> CalledBy;
    public readonly List<ThreadCallStack> ActiveCalls;
    public int MaxTotalElapsed;
    public int MaxSelfElapsed;
    /// <summary>
    /// Both minimums start at Int32.MaxValue so the first recorded time becomes the minimum;
    /// ClearProfileStatus restores this starting value.
    /// </summary>
    public int MinTotalElapsed = Int32.MaxValue;
    public int MinSelfElapsed = Int32.MaxValue;

    public MethodInfo(string name, string parameters, int handle)
    {
      Name = name;
      Parameters = parameters;
      Handle = handle;
      CalledBy = new Dictionary<MethodInfo, MethodCaller>(c_CallsDefaultCount);
      ActiveCalls = new List<ThreadCallStack>();
    }

    public override string ToString()
    {
      return string.Format("[{0}{1}, {2}]", Name, Parameters, Handle);
    }

    public string XMLAttrID
    {
      get
      {
        return string.Format(
              "handle='{0}' name='{1}' param='{2}'", Handle,
              ContentHelper.EscapeXml(Name), ContentHelper.EscapeXml(Parameters));
      }
    }

    private MethodInfo(string name)
    {
      Name = name;
      Parameters = "";
      Handle = 0;
    }

    public int CurrentActiveCalls
    {
      get { return ActiveCalls.Count; }
    }

    public void ClearProfileStatus()
    {
      lock (this)
      {
        foreach (MethodCaller caller in CalledBy.Values)
        {
          caller.Calls = 0;
          caller.Elapsed = 0;
        }
        MinTotalElapsed = Int32.MaxValue;
        MaxTotalElapsed = 0;
        MinSelfElapsed = Int32.MaxValue;
        MaxSelfElapsed = 0;
      }
    }
    
    public void ListProfileStatus(System.IO.TextWriter writer)
    {
      lock (this)
      {
        writer.WriteLine("<method {0}>", XMLAttrID);
        MethodCaller[] callers = new MethodCaller[CalledBy.Count];
        CalledBy.Values.CopyTo(callers, 0);
        // The values are copied to an array first so they can be sorted by descending Elapsed
        // without reordering the dictionary.
        Array.Sort(callers, MethodCaller.CompareByElapsed);
        foreach (MethodCaller caller in callers)
        {
          // Callers whose counts were reset to zero are left out of the report, and so is the
          // no-caller entry.
          if (caller.Calls != 0 && caller.Caller != NoMethod) // Direct comparison for performance - we have unique instances
          {
            writer.WriteLine("<called-by {0}/>", caller.FormatStatusAttr(caller.Caller));
          }
        }
        writer.WriteLine("</method>");
      }
    }

    internal MethodCaller Total
    {
      get
      {
        // A new object is built on each read; for example, callers with 3 and 4 calls give a total
        // with Calls 7.
        MethodCaller total = new MethodCaller(TotalMethod);
        foreach (MethodCaller caller in CalledBy.Values)
        {
          total.Calls += caller.Calls;
          total.Elapsed += caller.Elapsed;
        }
        return total;
      }
    }
  }
}
