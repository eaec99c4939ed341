namespace DALRORO.Profiler
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.IO;
  using System.Reflection;
  using System.Text;
  using System.Threading;

  using DALRORO.Profiler.Common;
  using DALRORO.Profiler.Config;
  using DALRORO.Profiler.RemoteControl;
  using DALRORO.Utility.Logging;

  /// <summary>
  /// This is the API through which an application communicates with
  /// the DALRORO .NET CLR Profiler, when profiling it at runtime.
  /// </summary>
  public static class Runtime
  {
    /// <summary>
    /// Get profiler configuration (read-only).
    /// </summary>
    public static IAppConfig Config
    {
      get { return RuntimeConfig.Instance; }
    }

    /// <summary>
    /// Return the folder where the profiler stores reports.
    /// </summary>
    /// <remarks>
    /// The report folder is platform dependent, in particular NetCF and full .NET use a different folder,
    /// and this may also be configurable.
    /// </remarks>
    public static string ReportFolder
    {
      get
      {
        var isNetCF = Environment.OSVersion.Platform == PlatformID.WinCE;
        return isNetCF ? RuntimeConfig.Instance.ReportFolderNetCF : RuntimeConfig.Instance.ReportFolderNetFull;
      }
    }

    /// <summary>
    /// Check if the application is in a timing-enabled state while running.
    /// </summary>
    public static bool IsProfiled
    {
      get
      {
        // Init the runtime module
        Private.InitRuntimeModule(Assembly.GetCallingAssembly());
        // The app counts as profiled only when at least one method is registered; with an empty
        // list every snapshot and clear call is a logged no-op.
        return Private.Methods.Count > 0;
      }
    }

    internal static readonly IRemoteControl RemoteControl = RemoteControlPolicy.CreateRemoteControl();

    /// <summary>
    /// Start accepting TCP connections from the remote control.
    /// </summary>
    public static void StartControlServer()
    {
      // Init the runtime module
      Private.InitRuntimeModule(Assembly.GetCallingAssembly());

      // IsProfiled also calls InitRuntimeModule, so the server only starts when at least one
      // method is registered, and starting twice is skipped.
      if (IsProfiled && !RemoteControl.IsRunning)
      {
        RemoteControl.Start();
      }
    }

    /// <summary>
    /// Stop accepting TCP connections from the remote control.
    /// </summary>
    public static void StopControlServer()
    {
      // Init the runtime module
      Private.InitRuntimeModule(Assembly.GetCallingAssembly());

      if (IsProfiled && RemoteControl.IsRunning)
      {
        RemoteControl.Stop();
      }
    }

    /// <summary>
    /// Check if controll server is running
    /// </summary>
    public static bool IsControlServerRunning
    {
      get
      {
        // Init the runtime module
        Private.InitRuntimeModule(Assembly.GetCallingAssembly());

        return RemoteControl.IsRunning;
      }
    }

    /// <summary>
    /// Clear all timing status.
    /// </summary>
    public static void ClearProfileSnapshot()
    {
      // Init the runtime module
      Private.InitRuntimeModule(Assembly.GetCallingAssembly());

      // An unprofiled app only logs here and returns, so callers never see an exception for this
      // case.
      if (!IsProfiled)
      {
        RuntimeLogger.Log.Info("ClearProfileSnapshot ignored in unprofiled app");
        return;
      }

      RuntimeLogger.Log.Info("ClearProfileSnapshot begin");
      try
      {
        // Passes true because no method monitors are held yet; TakeProfileSnapshot passes false
        // since it already holds them.
        ClearCounters(true);
      }
      catch (Exception ex)
      {
        RuntimeLogger.Log.Exception("ClearProfileSnapshot failed", ex);
        // The RuntimeException constructor logs again, so a failure shows up twice in the log.
        throw new RuntimeException("ClearProfileSnapshot failed", ex);
      }
      finally
      {
        RuntimeLogger.Log.Info("ClearProfileSnapshot: done");
      }
    }

    /// <summary>
    /// Creates the timing report and then clears timing status.
    /// </summary>
    public static void TakeProfileSnapshot()
    {
      Private.InitRuntimeModule(Assembly.GetCallingAssembly());

      // The parameterless overload always clears, so two snapshots in a row leave the second
      // holding only calls made in between.
      TakeProfileSnapshot(true);
    }

    /// <summary>
    /// Creates the timing report with an unique filename and optionally clears timing status.
    /// </summary>
    /// <param name="clear">If set to true all timing status is cleared after the timing report has been created.</param>
    public static void TakeProfileSnapshot(Boolean clear)
    {
      Private.InitRuntimeModule(Assembly.GetCallingAssembly());

      var filename = Private.GenerateUniqueReportFilename();
      TakeProfileSnapshot(filename, clear);
    }

    /// <summary>
    /// Creates the timing report with the given filename and then clears timing status.
    /// </summary>
    /// <param name="filename">The filename to be used for the timing report when it is created.</param>
    public static void TakeProfileSnapshot(String filename)
    {
      Private.InitRuntimeModule(Assembly.GetCallingAssembly());

      TakeProfileSnapshot(filename, true);
    }

    /// <summary>
    /// Creates the timing report with the given filename and optionally clears timing status.
    /// </summary>
    /// <param name="filename">The filename to be used for the timing report when it is created.</param>
    /// <param name="clear">If set to true all timing status is cleared after the timing report has been created.</param>
    public static void TakeProfileSnapshot(string filename, bool clear)
    {
      Private.InitRuntimeModule(Assembly.GetCallingAssembly());

      TakeProfileSnapshot(filename, clear, "TakeProfileSnapshot", null);
    }

    internal static bool IsShuttingDown = false;

    internal static void TakeProfileSnapshot(
        string filename, bool clear,
        string origin, SnapshotCompletedHandler onSnapshotCompleted)
    {
      // This internal overload does no InitRuntimeModule of its own; the IsProfiled getter below
      // does it, using this assembly as the caller.
      if (!IsProfiled)
      {
        RuntimeLogger.Log.Info("TakeProfileSnapshot ignored in unprofiled app");
        return;
      }

      if (IsShuttingDown)
      {
        RuntimeLogger.Log.Info("TakeProfileSnapshot ignored in terminating app");
        return;
      }

      // Checked after the profiled and shutdown guards, so an empty name is only rejected when a
      // report would really be built.
      if (String.IsNullOrEmpty(filename))
      {
        throw new RuntimeException("TakeProfileSnapshot called with empty filename");
      }

      RuntimeLogger.Log.Info("TakeProfileSnapshot begin: clear={0} origin={1} filename={2}", clear, origin, filename);
      // Locking the list and then every method freezes all counters, so the summary and calls
      // sections describe the same moment.
      lock (Private.Methods)
      {
        // The start tick is kept so that the time spent building the report can be removed from
        // open frames in the finally block.
        var startTick = HiResTimer.TickCount;
        try
        {
          LockAllMethods();

          // create report
          var sb = new StringBuilder();
          using (TextWriter writer = new StringWriter(sb))
          {
            var dateLocal = DateTime.Now.ToString();
            var dateUTC = DateTime.UtcNow.Ticks;
            var clr = Environment.Version.ToString();
            var assem = new AssemblyFullName(Assembly.GetExecutingAssembly().FullName);
            var profiler = assem.Version.ToString();
            writer.WriteLine("<report version='{0}' time='{1}' utc='{2}' clr='{3}' profiler='{4}'>",
              RuntimeConfig.ReportVersion, dateLocal, dateUTC, clr, profiler);
            writer.WriteLine("<header><filename>{0}</filename><origin>{1}</origin></header>", ContentHelper.EscapeXml(filename), ContentHelper.EscapeXml(origin));

            writer.WriteLine("<summary>");
            foreach (var method in Private.Methods)
            {
              var methodTotal = method.Total;
              var methodActive = method.CurrentActiveCalls;
              // A method appears in the summary if it has calls or is still running; a running
              // method with zero finished calls gets a total of zero plus an active attribute.
              if ((methodTotal.Calls != 0) || (methodActive != 0))
              {
                var activeAttr = (methodActive == 0) ? string.Empty : string.Format(" active='{0}'", methodActive);
                // The min and max values are only written when the statistics feature is on;
                // otherwise the attribute text is empty.
                var statsAttr = !RuntimeConfig.FeatureEnabledStatistics ? "" :
                  string.Format(" total-min='{0}' total-max='{1}' self-min='{2}' self-max='{3}'",
                    method.MinTotalElapsed, method.MaxTotalElapsed,
                    method.MinSelfElapsed, method.MaxSelfElapsed);
                writer.WriteLine("<total {0}{1}{2}/>", methodTotal.FormatStatusAttr(method), statsAttr, activeAttr);
              }
            }
            writer.WriteLine("</summary>");

            writer.WriteLine("<calls>");
            foreach (var method in Private.Methods)
            {
              // Only methods with finished calls get a calls entry; methods that are only active
              // appear in the summary alone.
              if (method.Total.Calls != 0)
              {
                method.ListProfileStatus(writer);
              }
            }
            writer.WriteLine("</calls>");

            writer.WriteLine("</report>");
          }

          if (clear)
          {
            RuntimeLogger.Log.Info("TakeProfileSnapshot: clear timing status");
            // The content is already in sb, so clearing here does not change the report; false is
            // passed because the locks are already held.
            ClearCounters(false);
          }

          {
            var content = sb.ToString();

            try
            {
              RuntimeLogger.Log.Info("TakeProfileSnapshot report saved to {0}", filename);
            }
            catch (Exception ex)
            {
              try
              {
                var msg = String.Format("TakeProfileSnapshot: Error writing report file {0}", filename);
                RuntimeLogger.Log.Exception(msg, ex);
              }
              catch
              {
                RuntimeLogger.Log.Exception("TakeProfileSnapshot: Error writing report file", ex);
              }
            }

            // save in remote control
            RemoteControl.PostSnapshot(content, filename, onSnapshotCompleted, OnPostSnapshotCompleted);
          }
        }
        catch (Exception ex)
        {
          RuntimeLogger.Log.Exception("TakeProfileSnapshot failed", ex);
          throw new RuntimeException("TakeProfileSnapshot failed", ex);
        }
        finally
        {
          try
          {
            // shift all enter times with 'elapsed' to fix incorrect self counter
            var threadStack = Private.s_ThreadCallStack;
            if (threadStack != null)
            {
              // Example: a snapshot that took 40 ticks moves each open frame's StartTick forward
              // by 40, so the time spent reporting is not charged to those methods.
              var shiftTicks = HiResTimer.TickCount - startTick;
              // Only the calling thread's stack is shifted; frames on other threads keep their
              // start ticks.
              foreach (var frame in threadStack.CallStack.ToArray())
              {
                frame.StartTick += shiftTicks;
              }
            }

            // Must run even after a failure, or every method monitor stays held and profiled code
            // blocks on it.
            UnlockAllMethods();
          }
          catch (Exception ex)
          {
            RuntimeLogger.Log.Exception("TakeProfileSnapshot failed cleanup", ex);
            throw new RuntimeException("TakeProfileSnapshot failed cleanup", ex);
          }
          finally
          {
            RuntimeLogger.Log.Info("TakeProfileSnapshot done");
          }
        }
      }
    }

    private static void ClearCounters(bool lockAllMethods)
    {
      try
      {
        if (lockAllMethods)
        {
          LockAllMethods();
        }

        // clear stats
        // can't clear active calls since threads are running, but clear the call stacks which may be inconsistent after clear
        var activeCallStacks = new Dictionary<ThreadCallStack, ThreadCallStack>();
        foreach (var method in Private.Methods)
        {
          method.ClearProfileStatus();
          foreach (var callStack in method.ActiveCalls)
          {
            activeCallStacks[callStack] = callStack;
          }
        }

        // clear all call stack counters
        foreach (var callStack in activeCallStacks.Values)
        {
          foreach (var frame in callStack.CallStack.ToArray())
          {
            // Only child time is reset; call counts held by ActiveCalls cannot be cleared while
            // threads are still running.
            frame.ChildElapsed = 0;
          }
        }
      }
      finally
      {
        if (lockAllMethods)
        {
          UnlockAllMethods();
        }
      }
    }

    private static void LockAllMethods()
    {
      foreach (var method in Private.Methods)
      {
        // Methods are entered in list order; UnlockAllMethods exits in the same order, and every
        // call site must pair the two.
        Monitor.Enter(method);
      }
    }

    private static void UnlockAllMethods()
    {
      foreach (var method in Private.Methods)
      {
        Monitor.Exit(method);
      }
    }

    private static void OnPostSnapshotCompleted(bool ok, string filename, SnapshotCompletedHandler snapshotCompleted)
    {
      string path = System.IO.Path.Combine(Runtime.ReportFolder, filename);
      try
      {
        if (!ok)
        {
          RuntimeLogger.Log.Warning("OnPostSnapshotCompleted failed, report={0}", path);
        }
        else
        {
          RuntimeLogger.Log.Info("OnPostSnapshotCompleted ok, report={0}", path);
        }
      }
      finally
      {
        // The caller's handler runs even if logging throws, and it gets the bare filename rather
        // than the combined path.
        if (snapshotCompleted != null)
        {
          snapshotCompleted(filename);
        }
      }
    }

    /// <summary>
    /// Does nothing for Silverlight apps
    /// </summary>
    public static void Shutdown()
    {
      RuntimeLogger.Log.Info("Shutdown is ignored for Silverlight apps");
    }
  }

  internal static class RuntimeLogger
  {
    public static Utility.Logging.Logger Log = LogManager.Instance.CreateLogger("App");

    static Object s_LogEventLock = new object();
    // Per thread, so only this thread's own nested messages are dropped.
    [ThreadStatic]
    static bool m_InsideLogEvent;

    internal static void OnLogEvent(LogLevel level, string message)
    {
      bool entered = false;
      try
      {
        // The flag is read and set under the lock, so a message logged from inside this handler is
        // dropped instead of recursing.
        lock (s_LogEventLock)
        {
          if (m_InsideLogEvent)
          {
            // Avoid possible recursion (i.e. log event for the runtime logger)
            return;
          }
          m_InsideLogEvent = true;
          entered = true;
        }

        InitRuntimeLogger();
        var dateLocal = DateTime.Now.ToString();
        string levelStr;
        switch (level)
        {
          case LogLevel.Trace:
            levelStr = "[trce]";
            break;
          case LogLevel.Info:
            levelStr = "[info]";
            break;
          case LogLevel.Warning:
            levelStr = "[WARN]";
            break;
          case LogLevel.Error:
            levelStr = "*ERROR";
            break;
          default:
            levelStr = "[----]";
            break;
        }
        var msg = string.Format("{0} {1}: {2}", dateLocal, levelStr, message);

        // Post to rc (if any)
        try
        {
          // Errors from the remote control are swallowed, so logging never fails because of the
          // network.
          Runtime.RemoteControl.PostMessage(level, message);
        }
        catch
        {
        }

        // Show warnings and errors with message box
        if (level >= LogLevel.Warning)
        {
          try
          {
            System.Windows.MessageBox.Show(msg);
          }
          catch
          {
          }
        }
      }
      finally
      {
        // Only the call that set the flag resets it, so a nested call that returned early leaves
        // it set for the outer one.
        if (entered)
          m_InsideLogEvent = false;
      }
    }

    public static void InitRuntimeLogger()
    {
      // Double-checked: the fast path skips the lock once the flag is set, and the check is
      // repeated under the lock.
      if (m_IsInitialized)
      {
        return;
      }

      lock (m_IsInitializedLock)
      {
        if (m_IsInitialized)
        {
          return;
        }
        m_IsInitialized = true;
      }

    }

    private static bool m_IsInitialized = false;
    static object m_IsInitializedLock = new object();
  }
}
