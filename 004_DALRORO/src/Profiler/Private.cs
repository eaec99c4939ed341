using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using DALRORO.Profiler.Common;
using DALRORO.Profiler.Config;
using DALRORO.Utility;
using DALRORO.Utility.Logging;

namespace DALRORO.Profiler
{
    /// <summary>
    /// Entry points injected into the profiled code.
    /// </summary>
    public static class Private
    {
        /*
         * Constants.
         */

        static string s_ProfilerMethodNamesResource = "DALRORO.Profiler.names.bin";
        /// <summary>
        /// Each entry is an int32 count followed by that many int32 method ids, each an index into
        /// Methods, so it can only be applied after the names resource has been decoded.
        /// </summary>
        static string s_ProfilerHideAtRuntimeResource = "DALRORO.Profiler.hide.bin";

        /*
         * Class constants.
         */

        /// <summary>
        /// Thread data slot holding each thread's call stack.
        /// </summary>
        internal static LocalDataStoreSlot ThreadCallStackSlot = Thread.AllocateDataSlot();

        // Keep track of the profiled methods.
        // Provide the initial capacity for the list in order to avoid to many reallocations and memory copies.
        static int s_MethodInfoSize = 1000;
        /// <summary>
        /// Indexed by method handle: the position in this list equals the id given to the method by
        /// RegisterMethod, so entries must only ever be appended, never removed or reordered.
        /// </summary>
        internal static IList<MethodInfo> Methods = new List<MethodInfo>(s_MethodInfoSize);
        /// <summary>
        /// Next id to hand out; kept equal to Methods.Count because both are updated together in
        /// RegisterMethod.
        /// </summary>
        internal static int MethodCount = 0;

        /*
         * Private Class variables.
         */

        private static bool m_IsRuntimeModuleInitialized = false;
        /// <summary>
        /// Used in report filenames; stays "(unknown)" if initialization never reaches the point
        /// where the executable name is set.
        /// </summary>
        private static string ExecutableName = "(unknown)";

        // State used by OnNameDecoded.
        private static IList<string> m_DecodedNamesBuf = new List<string>(3);

        // Ensure all report files have a unique filename.
        private static object s_FilenameLock = new object();
        /// <summary>
        /// Together with the counter below, makes filenames generated within the same second
        /// unique; only read or written under s_FilenameLock.
        /// </summary>
        private static string m_LastFilenameTimestamp = String.Empty;
        private static int m_LastFilenameUniqueExt = 0;

        /*
         * Manage TakeSnapshot functionality.
         */

        private static int s_TakeSnapshotMaxWait = 4000; // msec
        /// <summary>
        /// With a 4000 ms maximum and a 200 ms interval, the snapshot wait polls at most 20 times.
        /// </summary>
        private static int s_TakeSnapshotWaitInterval = 200; // msec
        private static Object s_TakeSnapshotLock = new Object();
        /// <summary>
        /// Filenames of snapshots that have started but not yet completed; an entry is removed by
        /// OnSnapshotCompleted.
        /// </summary>
        private static IList<string> s_TakeSnapshotPending = new List<String>();

        /*
         * Public interface required by the profiled code.
         */

        /// <summary>
        /// Method injected by the profiler.
        /// Serves as the module's main entry point. Performs runtime initialization the
        /// first time the injected assembly is encountered in the profiled application.
        /// </summary>
        /// <param name="exename">The name of the executable being profiled.</param>
        private static void InitRuntimeModule(string exename)
        {
            // Every failure below is caught at the end and only logged, so the profiled
            // application keeps running even when initialization fails.
            try
            {
                // Well-defined state at start.
                // This value will be overwritten by the profiler in the new, profiled app assembly.
                bool isExeProfiled = true;

                // Wire up logging.
                LogManager.Instance.LogEvent += RuntimeLogger.OnLogEvent;

                // Optional runtime debug logging enabled by the user.
                RuntimeLogLevel userLogLevel = RuntimeConfig.Instance.RuntimeModuleLogLevel;
                // Levels not listed here leave the log manager's filter level unchanged.
                switch (userLogLevel)
                {
                    case RuntimeLogLevel.All:
                        LogManager.Instance.FilterLevel = LogLevel.Trace;
                        break;
                    case RuntimeLogLevel.Errors:
                        LogManager.Instance.FilterLevel = LogLevel.Error;
                        break;
                    case RuntimeLogLevel.Off:
                        LogManager.Instance.FilterLevel = LogLevel.Off;
                        break;
                }

                ExecutableName = Path.GetFileNameWithoutExtension(exename);

                // Always log which application got profiled.
                string loginfo = String.Format("Profiled app {0} started", ExecutableName);
                // When the level is All, the Info log line already reaches the control session
                // through OnLogEvent, so the message is pushed directly only in the other case.
                if (userLogLevel == RuntimeLogLevel.All)
                {
                    RuntimeLogger.Log.Info(loginfo);
                }
                else if (RuntimeConfig.Instance.RuntimeControlEnabled)
                {
                    Runtime.AppServer.PushMessage(LogLevel.Info, loginfo);
                }

                // Log config for troubleshooting.
                RuntimeLogger.Log.Info("Setting: ReportFolderNetFull={0}", RuntimeConfig.Instance.ReportFolderNetFull);
                RuntimeLogger.Log.Info("Setting: ReportFolderNetCF={0}", RuntimeConfig.Instance.ReportFolderNetCF);
                RuntimeLogger.Log.Info("Setting: AutoSnapshot={0}", RuntimeConfig.Instance.AutoSnapshot);
                RuntimeLogger.Log.Info("Setting: TinyMethodAction={0}", RuntimeConfig.Instance.TinyMethodAction);
                RuntimeLogger.Log.Info("Setting: RuntimeControlEnabled={0}", RuntimeConfig.Instance.RuntimeControlEnabled);
                RuntimeLogger.Log.Info("Setting: RuntimeControlPort={0}", RuntimeConfig.Instance.RuntimeControlPort);
                RuntimeLogger.Log.Info("Setting: RuntimeModuleLogLevel={0}", RuntimeConfig.Instance.RuntimeModuleLogLevel);

                // Log high-res timer properties.
                RuntimeLogger.Log.Info("HiRes: TickCount={0} UseEnvTick={1} Freq={2}", HiResTimer.TickCount, HiResTimer.UseEnvTick, HiResTimer.PerfFreq);

                // With the local set to true just above, this throw only fires if the injected
                // assembly has replaced that value.
                if (!isExeProfiled)
                {
                    throw new RuntimeException("This application was not successfully profiled. Run the profiler again and fix any reported errors.");
                }

                // Load and read the method-names resource.
                Assembly assembly = typeof(Private).Assembly;
                // The module cannot run without its own assembly's resources, so a missing one
                // stops initialization here.
                if (assembly == null)
                {
                    throw new RuntimeException("Missing 'Private' assembly");
                }
                byte[] bytes = null;
                using (Stream namesStream = assembly.GetManifestResourceStream(s_ProfilerMethodNamesResource))
                {
                    if (namesStream == null)
                    {
                        throw new RuntimeException("Missing method-name information");
                    }
                    try
                    {
                        bytes = new byte[namesStream.Length];
                        // A single Read may return fewer bytes than requested; the return value is
                        // not checked here.
                        namesStream.Read(bytes, 0, bytes.Length);
                    }
                    catch (OutOfMemoryException)
                    {
                        throw new RuntimeException("Out of memory loading method-names ({0} bytes needed)", namesStream.Length);
                    }
                    catch (Exception ex)
                    {
                        throw new RuntimeException("Failed to load method-names", ex);
                    }
                }

                // Decode method-names.
                try
                {
                    Decoder decoder = new Decoder();
                    // OnNameDecoded expects fragments in groups of three, so if the decoder emits
                    // a count that is not a multiple of three, the leftover fragments stay in the
                    // buffer.
                    decoder.Decode(bytes, OnNameDecoded);
                }
                catch (Exception ex)
                {
                    throw new RuntimeException("Failed to decode method-names", ex);
                }

                // Load and read the hide-at-runtime resource.
                using (Stream hideatruntimeStream = assembly.GetManifestResourceStream(s_ProfilerHideAtRuntimeResource))
                {
                    if (hideatruntimeStream == null)
                    {
                        throw new RuntimeException("Missing 'HideAtRuntime' information");
                    }
                    using (BinaryReader hideRead = new BinaryReader(hideatruntimeStream))
                    {
                        try
                        {
                            int length = hideRead.ReadInt32();
                            for (int i = 0; i < length; i++)
                            {
                                int id = hideRead.ReadInt32();
                                // The id comes from the resource; an id outside Methods throws,
                                // and that is reported as a parse failure.
                                Methods[id].HideAtRuntime = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            throw new RuntimeException("Failed to parse 'HideAtRuntime' attributes", ex);
                        }
                    }
                }

                if (RuntimeConfig.Instance.RuntimeControlEnabled)
                {
                    // The control server starts only after the method table and hidden flags are
                    // complete.
                    Runtime.StartControlServer();
                }

                // Done.
                RuntimeLogger.Log.Info("Init completed, resuming normal execution");
            }
            catch(Exception ex)
            {
                RuntimeLogger.Log.Exception("Init failed", ex);
            }
        }

        // Callback called for every decoded method-name.
        // The 'name-fragments' are appended to the shared buffer in the order they were encoded.
        // In order to compose a complete name of the method, we need to consume all three fragments,
        // and combine them into a single 'method-name'.
        private static void OnNameDecoded(string name)
        {
            // This buffer is shared and not locked, so decoding must run on one thread, as it does
            // under the initialization lock.
            m_DecodedNamesBuf.Add(name);

            if (m_DecodedNamesBuf.Count < 3)
            {
                return; // Not enough name fragments yet.
            }

            string namespace_ = m_DecodedNamesBuf[0];
            string typename = m_DecodedNamesBuf[1];
            string membername = m_DecodedNamesBuf[2];

            string fullname;
            // Types in the global namespace have an empty namespace fragment, which gives
            // "Type.Member" instead of ".Type.Member".
            if (namespace_.Length == 0)
            {
                fullname = string.Format("{0}.{1}", typename, membername);
            }
            else
            {
                fullname = string.Format("{0}.{1}.{2}", namespace_, typename, membername);
            }

            RegisterMethod(fullname);

            // Clearing the buffer leaves it ready for the next three fragments.
            m_DecodedNamesBuf.Clear();
        }

        // Maintains the list of decoded methods. For internal use only.
        private static void RegisterMethod(string name)
        {
            // Ids count up from 0 in decode order, which makes them the method handles the
            // injected calls pass in.
            int id = MethodCount++;
            MethodInfo entry = new MethodInfo(name, id);
            Methods.Add(entry);
        }

        /*
         * Callbacks into the profiler's runtime module.
         */

        /// <summary>
        /// Method injected by the profiler.
        /// The first call in a profiled method. Initializes the data structures of the profiled method,
        /// and updates its recursive count.
        /// </summary>
        /// <param name="magic">An integer just to verify that these methods have been injected by the same version of the profiler.</param>
        /// <param name="methodHandle">The index of the method being entered.</param>
        public static void EnterMethod(int magic, int methodHandle)
        {
            // Int32.MaxValue is the marker the injected calls pass; any other value means
            // assemblies were instrumented inconsistently. This throw is outside the try, so it
            // reaches the profiled code.
            if (magic != Int32.MaxValue)
            {
                throw new RuntimeException("Not all assembly-files have been profiled together. Run the profiler again on all your application's assembly-files.");
            }

            // Double-checked initialization: the first check avoids the lock on every call, and
            // the second stops two threads racing in from both running InitRuntimeModule.
            try
            {
                // Singleton protocol: assume multiple concurrent callers.
                if (!m_IsRuntimeModuleInitialized)
                {
                    // Use the statically initialized methods array as a singleton lock.
                    lock (Methods)
                    {
                        // Recheck condition once in lock.
                        if (!m_IsRuntimeModuleInitialized)
                        {
                            // Because GetCallingAssembly returns the assembly of the first
                            // instrumented method to run, the executable name is that assembly's
                            // manifest module name.
                            InitRuntimeModule(System.Reflection.Assembly.GetCallingAssembly().ManifestModule.Name);
                            // The flag is set even if initialization failed, because
                            // InitRuntimeModule swallows its own exceptions, so initialization is
                            // never attempted twice.
                            m_IsRuntimeModuleInitialized = true;
                        }
                    }
                }

                // Getting call-stack record for the current thread.
                ThreadCallStack callstack = Thread.GetData(ThreadCallStackSlot) as ThreadCallStack;
                // This is the first profiled call on this thread, so it gets a new stack.
                if (callstack == null)
                {
                    callstack = new ThreadCallStack();
                    Thread.SetData(ThreadCallStackSlot, callstack);

                    // Push a root caller on the logical callstack.
                    CallStackInfo info_root;
                    // A sentinel root entry means Peek in LeaveMethod and EnterLeaveMethod always
                    // finds a caller for top-level methods.
                    info_root.Method = MethodInfo.NoMethod;
                    info_root.Tick = 0;
                    callstack.CallStack.Push(info_root);
                }

                // Push the new method on the callstack.
                CallStackInfo info;
                // The handle indexes Methods; a handle outside the list throws, and that exception
                // is not caught here.
                info.Method = Methods[methodHandle];
                info.Method.OnMethodEnter(callstack);

                // Nested hidden methods each add one, and LeaveMethod takes one away for each, so
                // the level stays balanced.
                if (info.Method.HideAtRuntime)
                {
                    callstack.HideAtRuntimeLevel += 1;
                }

                // The tick is read last, so the profiler's own bookkeeping above is left out of
                // this method's measured time.
                info.Tick = HiResTimer.TickCount;
                callstack.CallStack.Push(info);
            }
            catch (System.InvalidOperationException)
            {
                // Calls before the counting is initialized are ignored.
            }
        }

        /// <summary>
        /// Method injected by the profiler.
        /// The last method called by a profiled method. Decrements the recursive count of the surrounding method
        /// and updates call times in the call graph.
        /// </summary>
        public static void LeaveMethod()
        {
            // Capture the stop-watch value as quickly as possible.
            int tickLeave = HiResTimer.TickCount;

            // The stack is never null here, because EnterMethod on the same thread always creates
            // it before the matching LeaveMethod runs.
            try
            {
                // Ask profiler about current thread's call-stack call.
                ThreadCallStack callstack = Thread.GetData(ThreadCallStackSlot) as ThreadCallStack;

                Stack<CallStackInfo> stack = callstack.CallStack;
                // The Pop must match the Push done in EnterMethod; an unbalanced Leave on an empty
                // stack throws InvalidOperationException, which is ignored below.
                CallStackInfo info = stack.Pop();
                MethodInfo method = info.Method;

                // Are we hiding the time spent in this method call at runtime?
                if (callstack.HideAtRuntimeLevel == 0)
                {
                    // Calculate the time spent in this method call.
                    int elapsed = tickLeave - info.Tick;

                    // Get the calling method of the current one.
                    MethodInfo caller = stack.Peek().Method;

                    // Decrement the recursive bookkeeping on the calling method.
                    // Register the time spent on the called edge in the call-graph state.
                    method.OnMethodLeave(callstack, caller, elapsed);
                }
                else
                {
                    // Decrement the recursive bookkeeping on the calling method.
                    method.OnMethodLeave(callstack);
                }

                // The level is checked before being decremented, so the time of the outermost
                // hidden method's own exit is also left unrecorded.
                if (method.HideAtRuntime)
                {
                    callstack.HideAtRuntimeLevel -= 1;
                }
            }
            catch (System.InvalidOperationException)
            {
                // Calls before the counting is initialized are ignored.
            }
        }

        /// <summary>
        /// Used for methods that record a call without a matching LeaveMethod: no entry is pushed
        /// and no time is measured, only the call edge is counted.
        /// </summary>
        public static void EnterLeaveMethod(int magic, int methodHandle)
        {
            if (magic != Int32.MaxValue)
            {
                throw new RuntimeException("Not all assembly-files have been profiled together. Run the profiler again on all your application's assembly-files.");
            }

            try
            {
                // Singleton protocol: assume multiple concurrent callers.
                if (!m_IsRuntimeModuleInitialized)
                {
                    // Use the statically initialized methods array as a singleton lock.
                    lock (Methods)
                    {
                        // Recheck condition once in lock.
                        if (!m_IsRuntimeModuleInitialized)
                        {
                            InitRuntimeModule(System.Reflection.Assembly.GetCallingAssembly().ManifestModule.Name);
                            m_IsRuntimeModuleInitialized = true;
                        }
                    }
                }

                // Getting call-stack record for the current thread.
                ThreadCallStack callstack = Thread.GetData(ThreadCallStackSlot) as ThreadCallStack;
                if (callstack == null)
                {
                    callstack = new ThreadCallStack();
                    Thread.SetData(ThreadCallStackSlot, callstack);

                    // Push a root caller on the logical callstack.
                    CallStackInfo info;
                    info.Method = MethodInfo.NoMethod;
                    info.Tick = 0;
                    callstack.CallStack.Push(info);
                }

                // Calls made while inside a hidden method are not recorded at all.
                if (callstack.HideAtRuntimeLevel == 0)
                {
                    // The caller is the top of the logical callstack.
                    MethodInfo caller = callstack.CallStack.Peek().Method;

                    // Record the call of the method.
                    MethodInfo method = Methods[methodHandle];
                    method.OnMethodEnterLeave(caller);
                }
            }
            catch (System.InvalidOperationException)
            {
                // Calls before the counting is initialized are ignored.
            }
        }

        /// <summary>
        /// Returns names such as "profile-App-20240101-120000.eqlog", and then "...-120000-1", "-2"
        /// for further calls within the same second.
        /// </summary>
        internal static String GenerateUniqueReportFilename()
        {
            lock (s_FilenameLock)
            {
                DateTime now = DateTime.Now;
                string timestamp = now.ToString("yyyyMMdd-HHmmss");

                // Several reports may be generated within the same second.
                // We need a bullet-proof (unique) algorithm for filenames.
                if (timestamp == m_LastFilenameTimestamp)
                {
                    // Counter values start at 1 for the second file in a second; the first file
                    // carries no suffix.
                    timestamp += string.Format("-{0}", ++m_LastFilenameUniqueExt);
                }
                else
                {
                    // New timestamp.
                    m_LastFilenameTimestamp = timestamp;
                    m_LastFilenameUniqueExt = 0;
                }

                // The device name can contain characters that are not valid in file name. We therefore
                // don't use it in the filename.

                return string.Format("profile-{0}-{1}.{2}", ExecutableName, timestamp, Naming.ReportInfo.Extension);
            }
        }

        public static void TakeSnapshotAtMain()
        {
            TakeSnapshot(AutoSnapshotFlag.Main);
        }

        public static void TakeSnapshotAtOnStop()
        {
            TakeSnapshot(AutoSnapshotFlag.OnStop);
        }

        public static void TakeSnapshotAtApplicationEnd()
        {
            TakeSnapshot(AutoSnapshotFlag.ApplicationEnd);
        }

        /// <summary>
        /// Holding the lock serializes snapshots, so only one is waited on at a time.
        /// </summary>
        private static void TakeSnapshot(AutoSnapshotFlag snapshot)
        {
            lock (s_TakeSnapshotLock)
            {
                // Is anyone connected to the runtime control server?
                // If so, we wait for the snapshot to complete asynchronously.
                bool waitForSnapshot = Runtime.AppServer.OpenSessionCount > 0;

                string filename = GenerateUniqueReportFilename();
                string origin = snapshot.ToString();

                // The filename is added to the pending list before the snapshot is requested, so
                // an early completion callback still finds and removes it.
                lock (s_TakeSnapshotPending)
                    s_TakeSnapshotPending.Add(filename);
                Runtime.TakeProfileSnapshot(filename, true, origin, OnSnapshotCompleted);

                int i;
                // While a control session is open, its completion is polled for up to 20 × 200 ms;
                // if it takes longer, the snapshot is logged as ok=False and the method returns
                // anyway.
                if (waitForSnapshot)
                {
                    // Wait for TakeProfileSnapshot to complete asynchronously up to 4 sec.
                    for (i = 0; i < s_TakeSnapshotMaxWait /s_TakeSnapshotWaitInterval; i++)
                    {
                        lock (s_TakeSnapshotPending)
                        {
                            if (!s_TakeSnapshotPending.Contains(filename))
                            {
                                break;
                            }
                        }
                        Thread.Sleep(s_TakeSnapshotWaitInterval);
                    }
                }
                else
                {
                    // We need to complete the snapshot before the process is let go.
                    OnSnapshotCompleted(filename);
                }

                bool ok;
                lock (s_TakeSnapshotPending)
                    ok = !s_TakeSnapshotPending.Contains(filename);
                RuntimeLogger.Log.Info("TakeSnapshot completed, origin={0} ok={1} wait={2} filename={3}",
                    origin, ok, waitForSnapshot, filename);
            }
        }

        private static void OnSnapshotCompleted(string filename)
        {
            RuntimeLogger.Log.Info("OnSnapshotCompleted");
            // This can be called from another thread while TakeSnapshot holds its lock and polls,
            // so the list is touched here under its own lock, as everywhere.
            lock (s_TakeSnapshotPending)
                s_TakeSnapshotPending.Remove(filename);
        }
    } // public static class Private
} // namespace DALRORO.Profiler
