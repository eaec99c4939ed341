using System;
using System.IO;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Threading;

using System.Diagnostics;

using DALRORO.Profiler;
using DALRORO.Profiler.Common;
using DALRORO.Utility; // for Decoder
using DALRORO.Profiler.Config; // RuntimeLogLevel, AutoSnapshotFlag

namespace DALRORO.Profiler
{
    /// <summary>
    /// Used from the profiled application - do not change name or API.
    /// </summary>
    public static class Private
    {
        /// <summary>
        /// Each thread gets its own call stack, so enter and leave on one thread never touch
        /// another thread's frames; it stays null until the thread's first profiled call.
        /// </summary>
        [ThreadStatic]
        internal static ThreadCallStack s_ThreadCallStack;

        //
        // CONSTANTS
        //
        static string s_ProfilerMethodNamesResource = "DALRORO.Profiler.names.bin";
        static string s_ProfilerHideAtRuntimeResource = "DALRORO.Profiler.hide.bin";

        /// <summary>
        /// Only the starting capacity of the method list; more methods than this still register,
        /// the list just grows.
        /// </summary>
        static int s_MethodInfoSize = 1000;

        // STATICS
        internal static IList<MethodInfo> Methods = new List<MethodInfo>(s_MethodInfoSize);
        /// <summary>
        /// Counts registered methods and hands out their ids, so a method's id always equals its
        /// index in Methods as long as registration only happens through RegisterMethod.
        /// </summary>
        internal static int MethodCount = 0;

        /// <summary>
        /// Set once InitRuntimeModule has ended, also after a failure; EnterMethod reads it without
        /// the lock, and InitRuntimeModule holds the lock on Methods until then.
        /// </summary>
        static bool m_IsRuntimeModuleInitialized = false;
        static bool m_IsRuntimeModuleInitStarted = false;

        /// <summary>
        /// Goes into every report filename; it stays "(unknown)" until InitRuntimeModule resolves
        /// the calling assembly, or for good if init stops early.
        /// </summary>
        static string ExecutableName = "(unknown)";

        // Support for random snapshot filename
        static Random m_Randomizer = new Random();

        // Buffer of type "x.y.z.t(A,B,C)" used during decoding of names
        static IList<string> m_DecodedNamesBuf = new List<string>();

        /// <summary>
        /// Runs once per process, started lazily from the first EnterMethod or EnterLeaveMethod. It
        /// decodes the method names into Methods (ids by decode order), marks hidden methods, sets
        /// up logging and then starts the control server.
        /// </summary>
        internal static void InitRuntimeModule(Assembly callingAssembly)
        {
            // Held until initialization has ended, so a second thread waits here until the names
            // are registered; the calls that initialization makes itself return at once.
            Monitor.Enter(Methods);
            try
            {
                // Always true here, so the "not successfully profiled" check further down never
                // throws.
                bool hasbeeninited = true;
                // Only the first caller goes on. Any exception after this point still leaves
                // the flag set, so a failed init is never retried.
                if (m_IsRuntimeModuleInitStarted)
                { // No re-init
                    return;
                }

                m_IsRuntimeModuleInitStarted = true;

                // Load the unique file-IDs and -names already decoded
                Assembly profilerAssembly = typeof(Private).Assembly;
                if (profilerAssembly == null)
                {
                    throw new RuntimeException("InitRuntimeModule: Missing 'Private' assembly");
                }

                byte[] buffer = null;
                // An empty or absent names resource returns quietly: no methods, logging or
                // control server get set up, and any later EnterMethod will index an empty Methods
                // list.
                using (Stream infile = profilerAssembly.GetManifestResourceStream(s_ProfilerMethodNamesResource))
                {
                    if ((infile == null) || (infile.Length == 0))
                    { // No methods registered!
                        return;
                    }

                    try
                    {
                        buffer = new byte[infile.Length];
                        // A single Read call is assumed to fill the whole buffer; the return count
                        // is not checked.
                        infile.Read(buffer, 0, buffer.Length);
                    }
                    catch (OutOfMemoryException)
                    {
                        throw new RuntimeException("InitRuntimeModule: Out of memory loading method-names ({0} bytes needed)", infile.Length);
                    }
                    catch (Exception ex)
                    {
                        throw new RuntimeException("InitRuntimeModule: Failed to load method-names", ex);
                    }
                }

                try
                { // Decode the names
                    Decoder decoder = new Decoder();
                    // Calls OnNameDecoded once for each decoded string, in order; every "." marker
                    // closes one method registration.
                    decoder.Decode(buffer, new Decoder.StringDecodedHandler(OnNameDecoded));
                }
                catch (Exception ex)
                {
                    throw new RuntimeException("InitRuntimeModule: Failed to decode method-names", ex);
                }

                // Load the 'hide at runtime' information
                using (Stream infile = profilerAssembly.GetManifestResourceStream(s_ProfilerHideAtRuntimeResource))
                {
                    // Unlike the names resource, a missing hide resource is an error, because the
                    // names were already loaded by this point.
                    if (infile == null)
                    {
                        throw new RuntimeException("InitRuntimeModule: Missing 'HideAtRuntime' information");
                    }

                    using (BinaryReader rd = new BinaryReader(infile))
                    {
                        try
                        {
                            // Layout is an Int32 count followed by that many Int32 method handles,
                            // read in the reader's little-endian order; a handle outside Methods
                            // throws and gets wrapped as a parse failure.
                            int numHideAtRuntime = rd.ReadInt32();

                            for (int i = 0; i < numHideAtRuntime; i++)
                            {
                                int methodHandle = rd.ReadInt32();

                                Methods[methodHandle].HideAtRuntime = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            throw new RuntimeException("InitRuntimeModule: Failed to parse 'HideAtRuntime' attributes", ex);
                        }
                    }
                }

                // PROLOG

                // Initial log-level
                Utility.Logging.LogManager.Instance.LogEvent += new Utility.Logging.LogEventHandler(RuntimeLogger.OnLogEvent);
                // Info is the level used only while the startup message and settings are logged;
                // the switch below then narrows it to the configured level.
                Utility.Logging.LogManager.Instance.FilterLevel = Utility.Logging.LogLevel.Info;
                RuntimeLogger.InitRuntimeLogger();

                if (callingAssembly == null)
                {
                    throw new RuntimeException("InitRuntimeModule: CallingAssembly is null");
                }
                ExecutableName = ResolveAssemblyName(callingAssembly);

                string msg = string.Format("Profiled application '{0}' started", ExecutableName);
                RuntimeLogLevel loglevel = RuntimeConfig.Instance.RuntimeModuleLogLevel;

                // With Remote logging the startup line goes straight to the desktop profiler,
                // prefixed with the log zone, instead of going through the local logger.
                if (loglevel == DALRORO.Profiler.Config.RuntimeLogLevel.Remote)
                {   // We want to be able to debug this log-message
                    DALRORO.Profiler.Runtime.RemoteControl.PostMessage(Utility.Logging.LogLevel.Info, RuntimeLogger.Log.Zone + ":" + msg);
                }
                else
                {
                    RuntimeLogger.Log.Info(msg);
                }

                // Remote and any other value not listed keep the Info filter set above.
                switch (loglevel)
                {
                    case RuntimeLogLevel.All:
                        Utility.Logging.LogManager.Instance.FilterLevel = Utility.Logging.LogLevel.Trace;
                        break;
                    case RuntimeLogLevel.Errors:
                        Utility.Logging.LogManager.Instance.FilterLevel = Utility.Logging.LogLevel.Error;
                        break;
                    case RuntimeLogLevel.Off:
                        Utility.Logging.LogManager.Instance.FilterLevel = Utility.Logging.LogLevel.Off;
                        break;
                }

                RuntimeLogger.Log.Info("Setting: FeatureEnabledStatistics={0}", DALRORO.Profiler.RuntimeConfig.FeatureEnabledStatistics);
                RuntimeLogger.Log.Info("Setting: OutputFolder={0}", RuntimeConfig.Instance.OutputFolder);
                RuntimeLogger.Log.Info("Setting: ReportFolderNetFull={0}", RuntimeConfig.Instance.ReportFolderNetFull);
                RuntimeLogger.Log.Info("Setting: ReportFolderNetCF={0}", RuntimeConfig.Instance.ReportFolderNetCF);
                RuntimeLogger.Log.Info("Setting: AutoSnapshot={0}", RuntimeConfig.Instance.AutoSnapshot);
                RuntimeLogger.Log.Info("Setting: TinyMethodAction={0}", RuntimeConfig.Instance.TinyMethodAction);
                RuntimeLogger.Log.Info("Setting: ServerControlHost={0}", RuntimeConfig.Instance.ServerControlHost);
                RuntimeLogger.Log.Info("Setting: ServerControlPort={0}", RuntimeConfig.Instance.ServerControlPort);
                RuntimeLogger.Log.Info("Setting: RuntimeModuleLogLevel={0}", RuntimeConfig.Instance.RuntimeModuleLogLevel);
                RuntimeLogger.Log.Info("Setting: AppType={0}", RuntimeConfig.Instance.AppType);
                RuntimeLogger.Log.Info("Setting: InputFolderOK={0}", RuntimeConfig.Instance.InputFolderOK);
                RuntimeLogger.Log.Info("HiRes: {0}", HiResTimer.ToString());

                // hasbeeninited is never cleared, so this branch never runs.
                if (!hasbeeninited)
                {
                    throw new RuntimeException("This application was not successfully profiled. Run the profiler again and fix any reported errors.");
                }

                // Immediately, try starting the Control Server
                Runtime.StartControlServer();

                RuntimeLogger.Log.Info("InitRuntimeModule completed");
            }
            catch (RuntimeException ex)
            {
                // Rethrowing the caught object this way resets its stack trace to this point.
                throw ex;
            }
            catch (Exception ex)
            {
                throw new RuntimeException("InitRuntimeModule failed", ex);
            }
            finally
            {
                m_IsRuntimeModuleInitialized = true;
                Monitor.Exit(Methods);
            }
        }

        /// <summary>
        /// Falls back to "noname-assembly" when the full name yields no simple name or
        /// Path.GetFileName rejects it.
        /// </summary>
        private static string ResolveAssemblyName(Assembly asm)
        {
            AssemblyFullName afn = new AssemblyFullName(asm.FullName);
            if (!string.IsNullOrEmpty(afn.Name))
            {
                try
                {
                    return System.IO.Path.GetFileName(afn.Name);
                }
                catch { }
            }
            return "noname-assembly";
        }

        /// <summary>
        /// Collects decoded strings until a "." arrives. The first string is the type name, the
        /// second the method name, and the rest are parameter types. For example "A.B", "Run",
        /// "int", "string", "." registers "A.B.Run" with parameters "int,string".
        /// </summary>
        private static void OnNameDecoded(string name)
        {
            if (name != ".")
            {
                m_DecodedNamesBuf.Add(name);
            }
            else
            { // Parameter-end
                // At least the type and method name must come before the dot; fewer strings means
                // the resource is out of step with the decoder.
                if (m_DecodedNamesBuf.Count < 2)
                {
                    throw new RuntimeException("OnNameDecoded: only read {0} before dot", m_DecodedNamesBuf.Count);
                }

                string fqName = m_DecodedNamesBuf[0];
                string methodName = m_DecodedNamesBuf[1];
                string parameters = "";
                for (int b = 2; b < m_DecodedNamesBuf.Count; b++)
                {
                    if (parameters.Length > 0)
                    {
                        parameters += ",";
                    }
                    parameters += m_DecodedNamesBuf[b];
                }

                string wholename = String.Format("{0}.{1}", fqName, methodName);

                RegisterMethod(wholename, parameters);

                // The buffer must be cleared after each method, otherwise the next method's
                // strings would pile onto this one's.
                m_DecodedNamesBuf.Clear();
            }
        }

        /// <summary>
        /// Not locked; it is only called during the single decode pass inside InitRuntimeModule.
        /// </summary>
        private static void RegisterMethod(string name, string parameters)
        {
            // assign the current number of methods (NOTE: method IDs are 0-based)
            int id = MethodCount++;

            // create a new method registration info
            MethodInfo mi = new MethodInfo(name, parameters, id);

            // add method registration info to our collection of registrations
            Methods.Add(mi);
        }

        /// <summary>
        /// Called from the profiled code - do not change name or signature.
        /// </summary>
        /// <param name="magic">Magic number to validate and detect non-profiled DLLs</param>
        /// <param name="methodHandle">Method-handle (0-base-index)</param>
        public static void EnterMethod(int magic, int methodHandle)
        {
            // Instrumented code always passes Int32.MaxValue; any other value comes from an
            // assembly instrumented by a different profiler run, so its handles would not match
            // Methods.
            if (magic != Int32.MaxValue)
            {
                RuntimeLogger.Log.Error("EnterMethod: mismatching magic={0:X8} for handle={1}", magic, methodHandle);
                throw new RuntimeException("Not all assembly-files have been profiled together. Run the profiler again on all your application's assembly-files.");
            }

            try
            {
                if (!m_IsRuntimeModuleInitialized)
                {
                    // GetCallingAssembly is called from here so it resolves to the instrumented
                    // assembly that made this call.
                    InitRuntimeModule(Assembly.GetCallingAssembly());
                }
                ThreadCallStack threadStack;
                try
                {
                    if (s_ThreadCallStack == null)
                    { // New thread detected...
                        // The per-thread stack is sized from MethodCount at first use on that
                        // thread, so it must run after InitRuntimeModule has registered the
                        // methods.
                        s_ThreadCallStack = new ThreadCallStack(Private.MethodCount);
                    }
                    // ASSERT: s_ThreadCallStack != null

                    threadStack = s_ThreadCallStack;
                }
                catch (InvalidOperationException)
                {
                    // Skipping Enter here while LeaveMethod still pops would leave the two
                    // unbalanced on this thread.
                    return;
                }

                // Create a method call entry and store it in the thread stack along with a timestamp
                CallStackFrame frame = new CallStackFrame();

                // add information about this call to the thread's call stack
                MethodInfo calledMethodInfo = Methods[methodHandle];
                frame.Method = calledMethodInfo;

                // add this thread to the set of active threads in the called method
                lock (calledMethodInfo)
                {
                    // Records this thread as being inside the method. LeaveMethod removes one
                    // entry and checks for another to detect recursion; the list is shared between
                    // threads, hence the lock.
                    calledMethodInfo.ActiveCalls.Insert(0, threadStack);
                }

                if (calledMethodInfo.HideAtRuntime)
                {
                    // Hidden methods nest, so this is a depth counter; statistics are only
                    // recorded while it is 0.
                    threadStack.HideAtRuntimeLevel++;
                }

                // store the current time as when the call started
                frame.StartTick = HiResTimer.TickCount;

                // add information about this method call to the thread's stack
                threadStack.CallStack.Push(frame);
            }
            catch (Exception x)
            {
                RuntimeLogger.Log.Exception("EnterMethod", x);
                throw;
            }
        }

        /// <summary>
        /// Called from the profiled code - do not change name or signature.
        /// </summary>
        public static void LeaveMethod()
        {
            // Pops the frame that EnterMethod pushed, then adds the elapsed time and a call count
            // to the caller-to-callee edge, and adds the time to the caller frame's child time so
            // the caller's self time leaves it out.
            try
            {
                ThreadCallStack threadStack;
                try
                {
                    threadStack = s_ThreadCallStack;
                }
                catch (InvalidOperationException)
                { // This is the .Net WinMobile* issue which randomly complains "length must not be smaller than zero"...
                    return;
                }

                // This thread never entered a profiled method, so there is nothing to pop.
                if (threadStack == null)
                {
                    return;
                }

                // get stored time tick value and call info
                CallStackFrame callFrame = threadStack.CallStack.Pop();
                MethodInfo calledMethodInfo = callFrame.Method;

                // The level is checked before this method's own hide flag lowers it below, so a
                // hidden method's own exit is also left out of the statistics.
                if (threadStack.HideAtRuntimeLevel == 0)
                {
                    lock (calledMethodInfo)
                    {
                        // calculate time for the call to complete
                        int tickElapsed = HiResTimer.TickCount - callFrame.StartTick;

                        // query the last call from the call stack, it is the caller
                        CallStackFrame topCallFrame = threadStack.CallStack.Peek();

                        // find reference to caller in called method's information instance
                        MethodInfo callingMethodInfo = topCallFrame.Method;
                        MethodCaller mc;
                        if (false == calledMethodInfo.CalledBy.TryGetValue(callingMethodInfo, out mc))
                        {	// no references from the current call have been observed, create initial reference from/to calling/called method
                            mc = new MethodCaller(callingMethodInfo);
                            calledMethodInfo.CalledBy.Add(callingMethodInfo, mc);
                        }

                        // update total method info entries
                        if (tickElapsed > calledMethodInfo.MaxTotalElapsed)
                            calledMethodInfo.MaxTotalElapsed = tickElapsed;
                        if (tickElapsed < calledMethodInfo.MinTotalElapsed)
                            calledMethodInfo.MinTotalElapsed = tickElapsed;

                        // calculate method's self execution time

                        int selfTick = tickElapsed - callFrame.ChildElapsed;

                        // update self/own method info

                        if (selfTick > calledMethodInfo.MaxSelfElapsed)
                            calledMethodInfo.MaxSelfElapsed = selfTick;
                        if (selfTick < calledMethodInfo.MinSelfElapsed)
                            calledMethodInfo.MinSelfElapsed = selfTick;

                        // remove the thread from the set of 'currently active' threads
                        calledMethodInfo.ActiveCalls.Remove(threadStack);

                        // Another entry for this thread means an outer call to the same method is
                        // still open. Its time is counted as 0 here so the outer call does not
                        // count it twice, but it still adds one to Calls.
                        if (calledMethodInfo.ActiveCalls.Contains(threadStack))
                        { // This method has been recursively called.
                            tickElapsed = 0;
                        }


                        // store elapsed time for method
                        mc.Calls++;
                        mc.Elapsed += tickElapsed;
                        topCallFrame.ChildElapsed += tickElapsed;
                    }
                }
                else
                {
                    // Even when hidden, the thread entry must be removed so later recursion checks
                    // stay correct.
                    lock (calledMethodInfo)
                    {
                        calledMethodInfo.ActiveCalls.Remove(threadStack);
                    }
                }

                if (calledMethodInfo.HideAtRuntime)
                {
                    threadStack.HideAtRuntimeLevel--;
                }
            }
            catch (Exception x)
            {
                RuntimeLogger.Log.Exception("LeaveMethod", x);
                throw;
            }
        }


        /// <summary>
        /// One call stands for both the enter and the leave of a tiny method. Only the call count
        /// is kept, and no frame is pushed, so there is nothing for LeaveMethod to pop.
        /// </summary>
        public static void EnterLeaveMethod(int magic, int methodHandle)
        {
            if (magic != Int32.MaxValue)
            {
                RuntimeLogger.Log.Error("EnterLeaveMethod: mismatching magic={0:X8} for handle={1}", magic, methodHandle);

                throw new RuntimeException("Not all assembly-files have been profiled together. Run the profiler again on all your application's assembly-files.");
            }

            try
            {
                if (!m_IsRuntimeModuleInitialized)
                {
                    InitRuntimeModule(Assembly.GetCallingAssembly());
                }


                ThreadCallStack threadStack;
                try
                {
                    if (s_ThreadCallStack == null)
                    { // New thread detected...
                        s_ThreadCallStack = new ThreadCallStack(Private.MethodCount);
                    }
                    // ASSERT: s_ThreadCallStack != null

                    threadStack = s_ThreadCallStack;
                }
                catch (InvalidOperationException)
                { // This is the .Net WinMobile* issue which randomly complains "length must not be smaller than zero"...
                    return;
                }

                // Peek needs an enclosing profiled frame; calling this on a thread whose stack is
                // empty throws.
                if (threadStack.HideAtRuntimeLevel == 0)
                { // Proceed to 'Enter' and 'Leave' the method as fast as possible. Because we cannot safely measure the time, we only measure 'counts'.

                    // Get the calling method
                    CallStackFrame topCallFrame = threadStack.CallStack.Peek();
                    MethodInfo callingMethodInfo = topCallFrame.Method;

                    // Get the called method
                    MethodInfo calledMethodInfo = Methods[methodHandle];

                    lock (calledMethodInfo)
                    { // Update called method's statistics

                        MethodCaller mc;
                        if (false == calledMethodInfo.CalledBy.TryGetValue(callingMethodInfo, out mc))
                        {	// no references from the current call have been observed, create initial reference from/to calling/called method
                            mc = new MethodCaller(callingMethodInfo);
                            calledMethodInfo.CalledBy.Add(callingMethodInfo, mc);
                        }

                        // update total time in caller method info
                        // Since we cannot measure time accurately (due to potential context switching), we force the time to look like the unprofiled application...
                        calledMethodInfo.MinTotalElapsed = 0;
                        // Min times are pinned to 0 to match the time that goes untracked, so
                        // these methods look like they cost nothing.
                        calledMethodInfo.MinSelfElapsed = 0;

                        // store elapsed time for call
                        mc.Calls++;
                    }
                }
            }
            catch (Exception x)
            {
                RuntimeLogger.Log.Exception("EnterLeaveMethod", x);
                throw;
            }
        }

        /// <summary>
        /// Format is profile-&lt;exe&gt;-&lt;yyyyMMdd-HHmmss&gt;-&lt;6 lowercase
        /// letters&gt;.&lt;ext&gt;. The random suffix keeps names apart within the same second,
        /// with 26^6 = 308,915,776 possible suffixes.
        /// </summary>
        internal static string GenerateUniqueReportFilename()
        {
            DateTime now = DateTime.Now;

            string nowStr = now.ToString("yyyyMMdd-HHmmss");

            string randomChars = "";
            string legalChars = "abcdefghijklmnopqrstuvwxyz";
            for (int i = 0; i < 6; i++)
            {
                // Random is not thread-safe, and calls from TakeSnapshot and from remote commands
                // can overlap here, so it is locked.
                lock (m_Randomizer)
                    randomChars += legalChars[m_Randomizer.Next(legalChars.Length)];
            }

            return string.Format("profile-{0}-{1}-{2}.{3}", ExecutableName, nowStr, randomChars, Config.Naming.ReportInfo.Extension);
        }


        public static void TakeSnapshotAtMain()
        {
            TakeSnapshot(DALRORO.Profiler.Config.AutoSnapshotFlag.Main);
        }

        public static void TakeSnapshotAtOnStop()
        {
            TakeSnapshot(DALRORO.Profiler.Config.AutoSnapshotFlag.OnStop);
        }

        public static void TakeSnapshotAtApplicationEnd()
        {
            TakeSnapshot(DALRORO.Profiler.Config.AutoSnapshotFlag.ApplicationEnd);
        }

        // Support for waiting for snapshot to complete

        static object s_TakeSnapshotLock = new object();

        /// <summary>
        /// The most time a snapshot waits for delivery: 4000 / 200 = 20 polls before it gives up.
        /// </summary>
        static int s_TakeSnapshotMaxWait = 4000;
        static int s_TakeSnapshotWaitInterval = 200;

        static IList<string> s_TakeSnapshotPending = new List<string>();
        static object s_TakeSnapshotPendingLock = new object();


        // Main Internal API methods
        static void TakeSnapshot(DALRORO.Profiler.Config.AutoSnapshotFlag snapshot)
        {
            // Snapshots run one at a time, so each pending filename gets its own wait loop.
            lock (s_TakeSnapshotLock)
            { // Not really required, but good habits

                // Determine if we are connected and therefore can wait for favorable termination
                bool waitForSnapshot = Profiler.Runtime.RemoteControl.IsConnected;

                // Generate a unique filename
                string filename = GenerateUniqueReportFilename();
                string origin = snapshot.ToString();

                // Setup information about pending request
                lock (s_TakeSnapshotPendingLock)
                    s_TakeSnapshotPending.Add(filename);

                // Perform the "registered" delegates
                Runtime.TakeProfileSnapshot(filename, true, origin, OnSnapshotCompleted);

                // Perform the actual waiting, if turned on
                if (waitForSnapshot)
                {
                    // Polls every 200 ms. When time runs out it removes the pending entry itself,
                    // so the next check finds it gone and the loop ends.
                    for (int i = 0; ; i += s_TakeSnapshotWaitInterval)
                    {
                        if (i >= s_TakeSnapshotMaxWait)
                        { // Timed out - force removal of waiting indication
                            OnSnapshotCompleted(filename);
                        }

                        // Synchronized check for status
                        lock (s_TakeSnapshotPendingLock)
                        {
                            if (s_TakeSnapshotPending.Contains(filename) == false)
                            {
                                break;
                            }
                        }
                        Thread.Sleep(s_TakeSnapshotWaitInterval);
                    }
                }
                else
                { //  Force removal of waiting indication
                    // Without a connection nothing would ever complete the request, so the entry
                    // is removed right away and the call does not block.
                    OnSnapshotCompleted(filename);
                }

                RuntimeLogger.Log.Info("TakeSnapshot completed, origin={0} wait={1} filename={2}", origin, waitForSnapshot, filename);
            }
        }

        /// <summary>
        /// Can run on the sender thread once the upload succeeds, or on the snapshot thread on
        /// timeout; removing an entry that is already gone has no effect.
        /// </summary>
        private static void OnSnapshotCompleted(string filename)
        {
            RuntimeLogger.Log.Info("OnSnapshotCompleted");

            lock (s_TakeSnapshotPendingLock)
            {
                s_TakeSnapshotPending.Remove(filename);
            }
        }
    }
}
