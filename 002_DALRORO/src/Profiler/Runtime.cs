using System;
using System.Threading;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Reflection;
using System.Runtime.CompilerServices;
using DALRORO.Profiler.Common;
using DALRORO.Profiler;
using DALRORO.Profiler.RemoteControl;


namespace DALRORO.Profiler
{
    /// <summary>
    /// The Runtime Module is injected into a profiled application post-build.
    /// It is initialized from a call to the static constructor.
    /// </summary>
    public static class Runtime
    {
        #region Api

        /// <summary>
        /// This property returns the current configuration
        /// </summary>
        public static DALRORO.Profiler.Config.IAppConfig Config
        {
            get { return RuntimeConfig.Instance; }
        }

        /// <summary>
        /// Returns the configured runtime report folder
        /// </summary>
        public static string ReportFolder
        {
            get
            {
                // On Windows CE the .NET Compact Framework report folder is used. On any other
                // platform the full-framework folder is used.
                bool isNetCF = Environment.OSVersion.Platform == PlatformID.WinCE;

                return isNetCF ? RuntimeConfig.Instance.ReportFolderNetCF : RuntimeConfig.Instance.ReportFolderNetFull;
            }
        }

        /// <summary>
        /// Returns if the current app is profiled
        /// </summary>
        public static bool IsProfiled
        {
            get
            {
                // Initialisation uses the calling assembly, so the first public call made from the
                // profiled app sets up the runtime.
                Private.InitRuntimeModule(Assembly.GetCallingAssembly());

                // The app counts as profiled only when at least one instrumented method is
                // registered.
                return Private.Methods.Count > 0;
            }
        }

        /// <summary>
        /// Start the control server - listening on an available port
        /// </summary>
        public static void StartControlServer()
        {
            Private.InitRuntimeModule(Assembly.GetCallingAssembly());
            if (IsProfiled && !RemoteControl.IsRunning)
            {
                RemoteControl.Start();
            }
        }

        /// <summary>
        /// Stop the control server
        /// </summary>
        public static void StopControlServer()
        {
            Private.InitRuntimeModule(Assembly.GetCallingAssembly());
            if (IsProfiled && RemoteControl.IsRunning)
            {
                RemoteControl.Stop();
            }
        }

        /// <summary>
        /// Check if the control server is running
        /// </summary>
        public static bool IsControlServerRunning
        {
            get
            {
                Private.InitRuntimeModule(Assembly.GetCallingAssembly());
                return RemoteControl.IsRunning;
            }
        }


        /// <summary>
        /// Clears all the profiling data
        /// </summary>
        public static void ClearProfileSnapshot()
        {
            Private.InitRuntimeModule(Assembly.GetCallingAssembly());
            if (!IsProfiled)
            {
                RuntimeLogger.Log.Info("ClearProfileSnapshot ignored in unprofiled app");
                return;
            }

            RuntimeLogger.Log.Info("ClearProfileSnapshot begin");
            try
            {
                // True is passed here because, unlike inside a snapshot, no method locks are held
                // yet.
                ClearCounters(true);

            }
            catch (Exception ex)
            {
                RuntimeLogger.Log.Exception("ClearProfileSnapshot failed", ex);
                throw new RuntimeException("ClearProfileSnapshot failed", ex);
            }
            finally
            {
                RuntimeLogger.Log.Info("ClearProfileSnapshot: done");
            }

        }


        /// <summary>
        /// Creates and returns a snapshot of the statistical data
        /// and clears all profiling counters.
        /// </summary>
        public static void TakeProfileSnapshot()
        {
            Private.InitRuntimeModule(Assembly.GetCallingAssembly());
            TakeProfileSnapshot(true);
        }

        /// <summary>
        /// Creates and returns a snapshot of the statistical data.
        /// </summary>
        /// <param name="clear">Specifies if all counters should be cleared.</param>
        public static void TakeProfileSnapshot(bool clear)
        {
            Private.InitRuntimeModule(Assembly.GetCallingAssembly());
            string filename = Private.GenerateUniqueReportFilename();
            TakeProfileSnapshot(filename, clear);
        }

        /// <summary>
        /// Creates and returns a snapshot of the statistical data
        /// and clears all profiling counters.
        /// </summary>
        /// <param name="filename">Specifies where the file should be stored</param>
        public static void TakeProfileSnapshot(string filename)
        {
            Private.InitRuntimeModule(Assembly.GetCallingAssembly());
            TakeProfileSnapshot(filename, true);
        }

        /// <summary>
        /// Creates and returns a snapshot of the statistical data.
        /// </summary>
       /// <param name="filename">Specifies where the file should be stored</param>
        /// <param name="clear">Specifies if all counters should be cleared.</param>
        public static void TakeProfileSnapshot(string filename, bool clear)
        {
            Private.InitRuntimeModule(Assembly.GetCallingAssembly());
            TakeProfileSnapshot(filename, clear, "TakeProfileSnapshot", null);
        }

        /// <summary>
        /// Creates and returns a snapshot of the statistical data.
        /// </summary>
        /// <param name="filename">Specifies where the file should be stored</param>
        /// <param name="clear">Specifies if all counters should be cleared.</param>
        /// <param name="origin">String identifying the profiler "API" used to request the snapshot is stored in xml</param>
        /// <param name="onSnapshotCompleted">Function to call when Posting of the snapshot is completed (for Silverlight POST)</param>
        internal static void TakeProfileSnapshot(string filename, bool clear, string origin, SnapshotCompletedHandler onSnapshotCompleted)
        {
            // An unprofiled or shutting-down app returns quietly without error, but an empty
            // filename throws.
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
            if (string.IsNullOrEmpty(filename))
                throw new RuntimeException("TakeProfileSnapshot called with empty filename");
            
            RuntimeLogger.Log.Info("TakeProfileSnapshot begin: clear={0} origin={1} filename={2}", clear, origin, filename);
            
            // Locks are taken in this order: the methods list first, then each method, then thread
            // stacks. Any other order risks deadlock with the profiling hooks.
            lock (Private.Methods) // disable profiling (lock order: methods list then threadstacks)
            {
                // The start tick is recorded so that time spent holding the locks can be credited
                // back to the calling thread's frames afterwards.
                int startTick = HiResTimer.TickCount;
                try
                {
                    // Holding every method monitor stops all threads from updating counters, so
                    // the report is internally consistent.
                    LockAllMethods();

                    StringBuilder report = new StringBuilder();
                    using (TextWriter text = new StringWriter(report))
                    {
                        string nowInSystemTimezone = DateTime.Now.ToString();
                        long utc = DateTime.UtcNow.Ticks;
                        string clrVersion = Environment.Version.ToString();
                        AssemblyFullName asf = new AssemblyFullName(System.Reflection.Assembly.GetExecutingAssembly().FullName);
                        string profilerVersion = asf.Version.ToString();

                        text.WriteLine("<report version='{0}' time='{1}' utc='{2}' clr='{3}' profiler='{4}'>", RuntimeConfig.ReportVersion, nowInSystemTimezone, utc, clrVersion, profilerVersion);
                        text.WriteLine("<header><filename>{0}</filename><origin>{1}</origin></header>",
                            ContentHelper.EscapeXml(filename), ContentHelper.EscapeXml(origin));
                        text.WriteLine("<summary>");
                        foreach (MethodInfo callee in Private.Methods)
                        {
                            MethodCaller total = callee.Total;
                            int current = callee.CurrentActiveCalls;
                            // Methods never called and not currently running are left out of the
                            // summary.
                            if (total.Calls != 0 || current != 0)
                            {
                                string active = current == 0 ? string.Empty : string.Format(" active='{0}'", current);
                                string statistics;
                                if(RuntimeConfig.FeatureEnabledStatistics)
                                    statistics = string.Format(" total-min='{0}' total-max='{1}' self-min='{2}' self-max='{3}'", callee.MinTotalElapsed, callee.MaxTotalElapsed, callee.MinSelfElapsed, callee.MaxSelfElapsed);
                                else
                                    statistics = "";
                                text.WriteLine("<total {0}{1}{2}/>",  total.FormatStatusAttr(callee) , statistics, active);
                            }
                        }
                        text.WriteLine("</summary>");
                        text.WriteLine("<calls>");
                        foreach (MethodInfo call in Private.Methods)
                        {
                            if (call.Total.Calls != 0)
                            {
                                call.ListProfileStatus(text);
                            }
                        }
                        text.WriteLine("</calls>");
                        text.WriteLine("</report>");
                    }

                    if (clear)
                    {
                        RuntimeLogger.Log.Info("TakeProfileSnapshot: clear timing status");
                        // False is passed because LockAllMethods above already holds every method
                        // monitor. Locking again and then unlocking here would release them too
                        // early.
                        ClearCounters(false); // clear the current zone, lazy o.w
                    }

                    string snapshot = report.ToString();

                    try
                    {
                        RuntimeLogger.Log.Info("TakeProfileSnapshot report saved to {0}", filename);
                    }
                    catch (Exception errWriteSnapshot)
                    {
                        string msg = string.Format("TakeProfileSnapshot: Error writing report file {0}", filename);
                        try { RuntimeLogger.Log.Exception(msg, errWriteSnapshot); }
                        catch { RuntimeLogger.Log.Exception("TakeProfileSnapshot: Error writing report file", errWriteSnapshot); }
                    }

                    // Upload snapshot to web
                    RemoteControl.PostSnapshot(snapshot, filename, onSnapshotCompleted, OnPostSnapshotCompleted);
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
                        // Reset the thread start ticks after potentially long locking
                        try
                        {
                            ThreadCallStack t = Private.s_ThreadCallStack;
                            if (t != null)
                            {
                                // Example: if the snapshot took 40 ticks, each open frame's
                                // StartTick moves forward by 40, so the blocked time is not
                                // counted in its elapsed time.
                                int offset = HiResTimer.TickCount - startTick;
                                foreach (CallStackFrame frame in t.CallStack.ToArray())
                                {
                                    frame.StartTick += offset;
                                }
                            }

                            // Unlocking happens only after the start ticks are adjusted, so no
                            // profiled call can finish with stale ticks.
                            UnlockAllMethods();
                        }
                        catch (Exception ex)
                        {
                            RuntimeLogger.Log.Exception("TakeProfileSnapshot failed cleanup", ex);
                            throw new RuntimeException("TakeProfileSnapshot failed cleanup", ex);
                        }
                    }
                    finally
                    {
                        RuntimeLogger.Log.Info("TakeProfileSnapshot done");
                    }
                }
            }
        }

        /// <summary>
        /// Clears all counters and fix all callstacks.
        /// Precondition: No other thread must try to pass a profiled method.
        /// </summary>
        /// <param name="lockAllMethods">If true; lock all profiled methods before clearing their info</param>
        private static void ClearCounters(bool lockAllMethods)
        {
            try
            {
                if(lockAllMethods)
                    LockAllMethods(); // disable profiling
                // A dictionary is used as a set because each thread's stack must be fixed only
                // once, even if it is active in several methods.
                Dictionary<ThreadCallStack, ThreadCallStack> activeCallStacks = new Dictionary<ThreadCallStack, ThreadCallStack>(); // use as set of ThreadCallStack (need Reference equality which is default for Dictionary keys)
                foreach (MethodInfo minf in Private.Methods) // Methods represent the call tree
                {
                    minf.ClearProfileStatus();
                    foreach (ThreadCallStack callstack in minf.ActiveCalls)
                        activeCallStacks[callstack] = callstack; // add to set
                }
                // Fix call stacks
                foreach (ThreadCallStack s in activeCallStacks.Values)
                {
                    foreach (CallStackFrame r in s.CallStack.ToArray())
                    {
                        // Counters were cleared, so time already charged to child calls must be
                        // dropped too. Otherwise later self times would come out negative or too
                        // small.
                        r.ChildElapsed = 0;
                    }
                }
            }
            finally
            {
                if(lockAllMethods)
                    UnlockAllMethods(); // re-enable profiling
            }
        }

        private static void LockAllMethods()
        {
            foreach (MethodInfo minf in Private.Methods)
            {
                // Every Monitor.Enter must be matched by an Exit in UnlockAllMethods over the same
                // Methods list. That list must not change while the locks are held.
                Monitor.Enter(minf);
            }

        }

        private static void UnlockAllMethods()
        {
            foreach (MethodInfo minf in Private.Methods)
            {
                Monitor.Exit(minf);
            }
        }

        private static void OnPostSnapshotCompleted(bool ok, string filename, SnapshotCompletedHandler snapshotCompleted)
        {
            // The filename is combined with the report folder only for logging and deletion. The
            // caller's callback receives the bare filename.
            string pathAndFilename = System.IO.Path.Combine(ReportFolder, filename);
            try
            {
                if (!ok)
                {
                    RuntimeLogger.Log.Warning("OnPostSnapshotCompleted failed, report={0}", pathAndFilename);
                    return;
                }

                RuntimeLogger.Log.Info("OnPostSnapshotCompleted ok, report={0}", pathAndFilename);
                if (Environment.OSVersion.Platform == PlatformID.WinCE) // .Net CF - the generated report is no longer interesting
                {
                    // Delete the uploaded NetCF report
                    try
                    {
                        System.IO.File.Delete(pathAndFilename);
                        RuntimeLogger.Log.Info("Removed pushed report {0}", pathAndFilename);
                    }
                    catch (Exception ex)
                    {
                        RuntimeLogger.Log.Warning("Error removing pushed report {0}: {1}", (pathAndFilename ?? "(null)"), (ex.Message ?? "unknown reason"));
                    }
                }
            }
            finally
            {
                // The caller's callback always runs, whether the post succeeded or failed.
                if (snapshotCompleted != null)
                    snapshotCompleted(filename);
            }
        }

        /// <summary>
        /// Silverlight ignores all calls to Shutdown.
        /// </summary>
        public static void Shutdown()
        {
            RuntimeLogger.Log.Info("Shutdown is ignored for Silverlight apps");
        }

        #endregion
        #region Privates

        /// <summary>
        /// This is created once by policy when the class is initialised. Logging during that time
        /// can find it still null.
        /// </summary>
        internal static readonly IRemoteControl RemoteControl = RemoteControlPolicy.CreateRemoteControl();
        /// <summary>
        /// Whether the runtime module is in shutdown mode or not
        /// </summary>
        internal static bool IsShuttingDown = false;

        #endregion
    }
}
