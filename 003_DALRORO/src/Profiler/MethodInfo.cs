/*
 * Keeps the profiling data for one method: MethodCaller counters keyed by the calling method, min
 * and max elapsed statistics, and the thread call stacks currently inside it. The instance itself
 * is the lock. ClearProfileStatus and ListProfileStatus lock it, and the snapshot code enters
 * every method's monitor before reading. ListProfileStatus writes a method element with called-by
 * children ordered by elapsed time. Total sums all callers into a fresh MethodCaller.
 */
namespace DALRORO.Profiler
{
  using System;
  using System.Collections.Generic;
  using System.IO;

  internal class MethodInfo
  {
    private const int c_CallsDefaultCount = 5;

    public readonly string Name;
    public readonly string Parameters;
    public readonly int Handle;
    public bool HideAtRuntime;
    public readonly IDictionary<MethodInfo, MethodCaller> CalledBy;
    public readonly List<ThreadCallStack> /*lock this*/ ActiveCalls;
    public int MaxTotalElapsed = 0;
    public int MaxSelfElapsed = 0;
    /// <summary>
    /// The minimums start at int.MaxValue so that the first measured value is always smaller and
    /// replaces them; ClearProfileStatus restores these same starting values.
    /// </summary>
    public int MinTotalElapsed = int.MaxValue;
    public int MinSelfElapsed = int.MaxValue;

    public MethodInfo(string name, string parameters, int handle)
    {
      Name = name;
      Parameters = parameters;
      Handle = handle;
      CalledBy = new Dictionary<MethodInfo, MethodCaller>(c_CallsDefaultCount);
      ActiveCalls = new List<ThreadCallStack>();
    }

    /// <summary>
    /// Returns [name + parameters + handle]
    /// For Debug and Log purposes only. 
    /// </summary>
    public override string ToString()
    {
      return string.Format("[{0}{1}, {2}]", Name, Parameters, Handle);
    }

    public string XMLAttrID
    {
      // Encapsulate into a single string to include escaped ' characters in method parameters
      get
      {
        return string.Format("handle='{0}' name='{1}' param='{2}'",
                                 Handle,
                                 DALRORO.Profiler.Common.ContentHelper.EscapeXml(Name),
                                 DALRORO.Profiler.Common.ContentHelper.EscapeXml(Parameters));
      }
    }


    /// <summary>
    /// These sentinels come from the private constructor, which leaves CalledBy and ActiveCalls
    /// null, so members that read those collections can't be used on them.
    /// </summary>
    public static readonly MethodInfo NoMethod = new MethodInfo("[none]");

    public static readonly MethodInfo TotalMethod = new MethodInfo("[total]");

    private MethodInfo(string name)
    {
      Name = name;
      Parameters = "";
      Handle = 0;
    }

    public int CurrentActiveCalls
    {
      get
      {
        return ActiveCalls.Count;
      }
    }

    /// <summary>
    /// Clears all profiling info (calls,elapsed) for this method
    /// The min and max statistics are also reset.
    /// </summary>
    public void ClearProfileStatus()
    {
      // Taking this instance's lock keeps the reset in step with other code that enters this
      // method's monitor, such as the snapshot, which locks all methods before it reads.
      lock (this)
      {
        foreach (var caller in CalledBy.Values)
        {
          caller.Calls = 0;
          caller.Elapsed = 0;
        }
        MinTotalElapsed = int.MaxValue;
        MaxTotalElapsed = 0;
        MinSelfElapsed = int.MaxValue;
        MaxSelfElapsed = 0;
      }
    }

    /// <summary>
    /// Prints the list of 'callers' for this method
    /// </summary>
    public void ListProfileStatus(TextWriter writer)
    {
      lock (this)
      {
        writer.WriteLine("<method {0}>", XMLAttrID);
        var details = new MethodCaller[CalledBy.Count];
        CalledBy.Values.CopyTo(details, 0);
        // Callers are copied to an array first, so the dictionary itself keeps its order. For
        // example, callers with elapsed 40, 90 and 10 are written as 90, 40, 10.
        Array.Sort(details, MethodCaller.CompareByElapsed);
        foreach (var caller in details)
        {
          // Callers with zero calls are skipped, for example after a clear, and so are calls
          // attributed to the NoMethod bottom-of-stack marker.
          if ((caller.Calls != 0) && (caller.Caller != NoMethod))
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
        // This builds a new object on each read without taking the lock, so callers that need a
        // consistent sum must hold the method's lock themselves, as the snapshot does.
        var total = new MethodCaller(TotalMethod);
        foreach (var caller in CalledBy.Values)
        {
          total.Calls += caller.Calls;
          total.Elapsed += caller.Elapsed;
        }
        return total;
      }
    }
  }
}
