using System;
using System.Text;
using System.Threading;
using System.IO;
using System.Reflection;

using DALRORO.Profiler.Common;
using DALRORO.Utility;
using DALRORO.Utility.Logging;
using DALRORO.Utility.SimpleHttpServer;
using DALRORO.Utility.SimpleHttpTwoWayServer;
using DALRORO.Profiler.Config;

namespace DALRORO.Profiler
{
    /// <summary>
    /// Public Runtime interface for the profiler. Can be used for enabling on-demand profiling etc.
    /// </summary>
    public static class Runtime
    {
        /// <summary>
        /// One control server per process, shared by every Start, Stop and push.
        /// </summary>
        internal static readonly ControlServer AppServer = new ControlServer();

        /// <summary>
        /// Returns the config object for the runtime
        /// </summary>
        public static IAppConfig Config
        {
            get { return RuntimeConfig.Instance; }
        }
        /// <summary>
        /// Returns the report folder for this app
        /// </summary>
        public static string ReportFolder
        {
            get
            {
                // The WinCE platform is taken to mean the Compact Framework. The folder is
                // returned as configured, with no placeholder expansion here.
                bool isCfNet = Environment.OSVersion.Platform == PlatformID.WinCE;
                return isCfNet ? RuntimeConfig.Instance.ReportFolderNetCF : RuntimeConfig.Instance.ReportFolderNetFull;
            }
        }
        /// <summary>
        /// Returns a value indicating whether the app has been profiled
        /// </summary>
        public static Boolean IsProfiled
        {
            // All public entry points do nothing while no method is registered.
            get { return Private.Methods.Count > 0; }
        }
        /// <summary>
        /// Starts a control server which allows remote on demand snapshots and live profile monitoring
        /// </summary>
        public static void StartControlServer()
        {
            if (!IsProfiled || AppServer.IsRunning)
                return;

            AppServer.Start();
        }
        /// <summary>
        /// Stops a running control server
        /// </summary>
        public static void StopControlServer()
        {
            if (!IsProfiled || !AppServer.IsRunning)
                return;

            AppServer.Stop();
        }
        /// <summary>
        /// Gets a value indication whether the control server is currently running
        /// </summary>
        public static Boolean IsControlServerRunning
        {
            get { return AppServer.IsRunning; }
        }
        /// <summary>
        /// Clears a profile snapshot (resets counters and timers). This method
        /// is useful for controlling profile snapshot to a specific scenario. 
        /// Typically you call this issue your profiling operation else filter out 
        /// setup data etc.
        /// </summary>
        public static void ClearProfileSnapshot()
        {
            try
            {
                RuntimeLogger.Log.Info("ClearProfileSnapshot begin");
                if (!IsProfiled)
                {
                    RuntimeLogger.Log.Info("ClearProfileSnapshot: not profiled, done");
                    return;
                }
                // Holding this lock keeps Private.Methods from changing during the loop. Each
                // method then takes its own lock.
                lock (Private.Methods)
                {
                    foreach (MethodInfo method in Private.Methods)
                    {
                        method.ClearProfileStatus();
                    }
                }
            }
            catch (Exception e)
            {
                throw new RuntimeException("ClearProfileSnapshot failed", e);
            }
            finally
            {
                // Runs on the early return and on failure too, so "done" is logged even then.
                RuntimeLogger.Log.Info("ClearProfileSnapshot: done");
            }
        }
        /// <summary>
        /// Create a profile snapshot as a XML file. The name of the file is based 
        /// on the assembly identifier and the numbers of the existing profiles 
        /// given by the output directory specified.
        /// </summary>
        public static void TakeProfileSnapshot()
        {
            TakeProfileSnapshot(true);
        }
        /// <summary>
        /// Create a profile snapshot as a XML file. The name of the file is based 
        /// on the assembly identifier and the numbers of the existing profiles 
        /// given by the output directory specified.
        /// </summary>
        /// <param name="clear">Indicates whether the profiling data should be reset after making the snapshot</param>
        public static void TakeProfileSnapshot(Boolean clear)
        {
            string filename = Private.GenerateUniqueReportFilename();
            TakeProfileSnapshot(filename, clear);
        }
        /// <summary>
        /// Save a profile snapshot to a file in the report folder,
        /// which is expected to exist.
        /// </summary>
        /// <param name="filename">The fully qualified report file name</param>
        public static void TakeProfileSnapshot(string filename)
        {
            TakeProfileSnapshot(filename, true);
        }
        /// <summary>
        /// Save a profile snapshot to a file in the report folder,
        /// which is expected to exist.
        /// </summary>
        /// <param name="filename">The fully qualified report file name</param>
        /// <param name="clear">Indicates whether the profiling data should be reset after making the snapshot</param>
        public static void TakeProfileSnapshot(string filename, Boolean clear)
        {
            TakeProfileSnapshot(filename, clear, "TakeProfileSnapshot", null);
        }
        /// <summary>
        /// The origin goes into the report header. onSnapshotCompleted receives the filename after
        /// the push completes, or at once when control is disabled. It is not called if an
        /// exception is thrown first.
        /// </summary>
        internal static void TakeProfileSnapshot(string filename, Boolean clear, string origin, SnapshotCompletedHandler onSnapshotCompleted)
        {
            RuntimeLogger.Log.Info("TakeProfileSnapshot begin: clear={0} origin={1} filename={2}", clear, origin, filename ?? "(null)");
            if (!IsProfiled)
            {
                RuntimeLogger.Log.Info("TakeProfileSnapshot done: app not profiled");
                return;
            }
            // Checked only after IsProfiled, so an empty name on an app that is not profiled
            // returns silently.
            if (String.IsNullOrEmpty(filename))
            {
                // This is not allowed
                string error = "TakeProfileSnapshot called with empty filename";
                RuntimeLogger.Log.Error(error);
                throw new RuntimeException(error);
            }
            lock (Private.Methods)
            {
                // Taken before any method lock, so the pause covers lock waits, report building
                // and file writing.
                int startTime = HiResTimer.TickCount;
                int pauseTime;
                try
                {
                    // Take all method locks before building the report
                    foreach (MethodInfo method in Private.Methods)
                    {
                        // Holding every method monitor freezes all counters, so the summary and
                        // calls sections agree. Instrumented threads block in enter and leave
                        // until the finally block. Monitors are reentrant, so the lock(this) calls
                        // made from this thread still succeed.
                        Monitor.Enter(method);
                    }
                    // Use a string builder 
                    StringBuilder builder = new StringBuilder();
                    using (TextWriter writer = new StringWriter(builder))
                    {
                        // Write report header
                        string time = DateTime.Now.ToString();
                        // The local time string is for people; UTC ticks give an unambiguous
                        // timestamp.
                        long utcticks = DateTime.UtcNow.Ticks;
                        string clr = Environment.Version.ToString();
                        string profiler = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                        writer.WriteLine("<report version='{0}' time='{1}' utc='{2}' clr='{3}' profiler='{4}'>",
                            RuntimeConfig.ReportVersion, time, utcticks, clr, profiler);
                        writer.WriteLine("<header><filename>{0}</filename><origin>{1}</origin></header>",
                            ContentHelper.EscapeXml(filename), ContentHelper.EscapeXml(origin));
                        writer.WriteLine("<summary>");
                        foreach (MethodInfo method in Private.Methods)
                        {
                            MethodCallStatus total = method.Total;
                            int activeCount = method.CurrentActiveCalls;

                            // Methods with calls still running but none completed are still
                            // listed, so long-running calls show up.
                            if ((total.Calls != 0) || (activeCount != 0))
                            {
                                string active = activeCount == 0 ? string.Empty : string.Format(" active='{0}'", activeCount);
                                string recursion = method.RecursionCount == 0 ? string.Empty : string.Format(" recursion='{0}'", method.RecursionCount);

                                writer.WriteLine("<total {0}{1}{2}/>", total.FormatStatusAttr(method), active, recursion);
                            }
                        }
                        writer.WriteLine("</summary>");
                        writer.WriteLine("<calls>");
                        foreach (MethodInfo method in Private.Methods)
                        {
                            if (method.Total.Calls != 0)
                            {
                                method.ListProfileStatus(writer);
                                if (clear)
                                {
                                    method.ClearProfileStatus();
                                }
                            }
                        }
                        writer.WriteLine("</calls>");
                        writer.WriteLine("</report>");
                    }
                    // Zeroes every method, including those skipped above because they had no
                    // calls.
                    if (clear)
                    {
                        foreach (MethodInfo method in Private.Methods)
                        {
                            method.ClearProfileStatus();
                        }
                    }
                    string report = builder.ToString();
                    // Create file name
                    string filepath = Path.Combine(ReportFolder, filename);
                    try
                    {
                        // Use a temporary file name
                        string temppath = filepath + ".tmp";
                        using (StreamWriter sw = File.CreateText(temppath))
                        {
                            sw.Write(report);
                        }
                        // Move it to the actual file name, replacing a report saved there before
                        File.Delete(filepath);
                        File.Move(temppath, filepath);

                        RuntimeLogger.Log.Info("TakeProfileSnapshot report saved to {0}", filepath);
                    }
                    catch (Exception e)
                    {
                        // Write failures are logged and then fail the snapshot, so the caller
                        // learns of them; no push or completion callback follows.
                        try
                        {
                            string error = String.Format("TakeProfileSnapshot: Error writing report file {0}",
                                filepath);
                            RuntimeLogger.Log.Exception(error, e);
                        }
                        catch
                        {
                            // Handle out of memory etc.
                            RuntimeLogger.Log.Exception("TakeProfileSnapshot: Error writing report file", e);
                        }
                        throw;
                    }
                    // Push snapshot to control server (if started)
                    if (RuntimeConfig.Instance.RuntimeControlEnabled)
                    {
                        // The context carries the filename and callback through to
                        // OnSnapshotPushCompleted.
                        SnapshotContext context = new SnapshotContext() { Filename = filename, SnapshotCompleted = onSnapshotCompleted };
                        AppServer.PushSnapshot(report, OnSnapshotPushCompleted, context);
                        RuntimeLogger.Log.Info("TakeProfileSnapshot: control enabled, push report");
                    }
                    else if (onSnapshotCompleted != null)
                    {
                        onSnapshotCompleted(filename);
                    }

                }
                catch (Exception e)
                {
                    throw new RuntimeException("TakeProfileSnapshot failed", e);
                }
                finally
                {
                    try
                    {
                        // Before releasing the locks, add the pause time to the start tick of each open call

                        // Get pause time
                        pauseTime = HiResTimer.TickCount - startTime;

                        // Get the call stack of this thread
                        ThreadCallStack tcs = Thread.GetData(Private.ThreadCallStackSlot) as ThreadCallStack;

                        // Push every entry in the stack up in time by pauseTime, effectively removing the record elapsed
                        // from the result in hindsight.
                        if (tcs != null)
                        {
                            // Only this thread's stack is shifted. Frames on other threads that
                            // were blocked on the locks still include the pause.
                            CallStackInfo[] stack = tcs.CallStack.ToArray();
                            tcs.CallStack.Clear();

                            int stackIdx = stack.Length;
                            while (stackIdx-- > 0)
                            {
                                stack[stackIdx].Tick += pauseTime;
                                tcs.CallStack.Push(stack[stackIdx]);
                            }
                        }
                        foreach (MethodInfo method in Private.Methods)
                        {
                            Monitor.Exit(method);
                        }
                    }
                    catch (Exception e)
                    {
                        throw new RuntimeException("TakeProfileSnapshot failed cleanup", e);
                    }
                    finally
                    {
                        RuntimeLogger.Log.Info("TakeProfileSnapshot done");
                    }
                }
            }
        }
        /// <summary>
        /// Invoked when the push finishes. The caller's completion callback sits in the finally
        /// block, so it runs whether the push failed, succeeded or the delete threw.
        /// </summary>
        static void OnSnapshotPushCompleted(PushedContent pc, Boolean ok)
        {
            SnapshotContext sc = pc.Context as SnapshotContext;
            string reportFile = Path.Combine(ReportFolder, sc.Filename);
            try
            {
                if (!ok)
                {
                    RuntimeLogger.Log.Warning("OnSnapshotPushCompleted failed, report={0}", reportFile);
                    return;
                }
                RuntimeLogger.Log.Info("OnSnapshotPushCompleted ok, report={0}", reportFile);

                // The file is no longer needed, remove it (on WinCE only)
                if (Environment.OSVersion.Platform != PlatformID.WinCE)
                    return;

                try
                {
                    File.Delete(reportFile);

                    RuntimeLogger.Log.Info("Removed pushed report {0}", reportFile);
                }
                catch (Exception ex)
                {
                    RuntimeLogger.Log.Warning("Error removing pushed report {0}: {1}", reportFile ?? "(null)", ex.Message ?? "unknown reason");
                }
            }
            finally
            {
                if (sc.SnapshotCompleted != null)
                {
                    sc.SnapshotCompleted(sc.Filename);
                }
            }

        }


    }
}
