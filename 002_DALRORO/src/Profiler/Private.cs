using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Reflection;
using System.Threading;

using DALRORO.Utility;
using DALRORO.Utility.Logging;
using DALRORO.Profiler.Common;
using DALRORO.Profiler.Config;
using static DALRORO.Profiler.Config.Naming;

namespace DALRORO.Profiler {
	/// <summary>
	/// Runtime side of the injected profiler: method registration from embedded resources,
	/// per-thread call stacks, per-caller timing, and snapshot requests.
	/// </summary>
	public static class Private {
		// Profiled application's entry point:
		// - Initialize runtime module

		// At runtime:
		// - entry into and exit from each profiled method is recorded

	// -------------------------------- Runtime module initialization -----------------

		// Constants
		static string s_ProfilerMethodNamesResource = "DALRORO.Profiler.names.bin";
		static string s_ProfilerHideAtRuntimeResource = "DALRORO.Profiler.hide.bin";
		static int s_MethodInfoSize = 1000;

		// Runtime variables
		[ThreadStatic] internal static ThreadCallStack s_ThreadCallStack;
		/// <summary>
		/// Indexed by method handle, so entries must be added in handle order and never removed or
		/// reordered.
		/// </summary>
		internal static IList<DALRORO.Profiler.MethodInfo> Methods = new List<DALRORO.Profiler.MethodInfo>(s_MethodInfoSize);
		internal static int MethodCount = 0;
		static bool m_IsRuntimeModuleInitialized = false;
		static bool m_IsRuntimeModuleInitStarted = false;
		static string ExecutableName = "(unknown)";
		static Random m_Randomizer = new Random();

		// Runtime methods
		internal static void InitRuntimeModule(Assembly callingAssembly) {
			// The lock is held until initialization has ended, so a second thread waits here until
			// the names are registered; the calls that initialization makes itself return at once.
			Monitor.Enter(Methods);
			try {
				// avoid multiple registrations if two threads call InitRuntimeModule() at the same time
				if (m_IsRuntimeModuleInitStarted) return;
				m_IsRuntimeModuleInitStarted = true;

				bool importantConditionFalse = true;

				// Locate the resources of this assembly
				Assembly myself = typeof(Private).Assembly;
				if (myself == null) {
					throw new RuntimeException("InitRuntimeModule: Missing 'Private' assembly");
				}

				// 1. Register all methods
				// Inside, setup initial name-resolution for all methods
				byte[] contents = null;
				// An absent or empty names resource means nothing was instrumented; initialization
				// stops here without reading the hide list or starting the logger.
				using (Stream methodNamesRes = myself.GetManifestResourceStream(s_ProfilerMethodNamesResource)) {
					if (methodNamesRes == null || methodNamesRes.Length == 0) {
						// The profiled IL contained no methods.
						return;
					}

					try {
						contents = new byte[methodNamesRes.Length];
						// A single Read call is assumed to fill the whole buffer; a short read
						// leaves trailing zero bytes for the decoder.
						methodNamesRes.Read(contents, 0, contents.Length);
					} catch (OutOfMemoryException) {
						throw new RuntimeException("InitRuntimeModule: Out of memory loading method-names ({0} bytes needed)", methodNamesRes.Length);
					} catch (Exception ex) {
						throw new RuntimeException("InitRuntimeModule: Failed to load method-names", ex);
					}
				}
				try {
					DALRORO.Utility.Decoder decoder = new DALRORO.Utility.Decoder();
					// The decoder calls OnNameDecoded once per token; each dot token registers one
					// method, so handles follow the resource order.
					decoder.Decode(contents, OnNameDecoded);
				} catch (Exception ex) {
					throw new RuntimeException("InitRuntimeModule: Failed to decode method-names", ex);
				}

				// 2. Read and apply the runtime-hide attribute
				using (Stream hideRes = myself.GetManifestResourceStream(s_ProfilerHideAtRuntimeResource)) {
					if (hideRes == null) {
						throw new RuntimeException("InitRuntimeModule: Missing 'HideAtRuntime' information");
					}

					using (BinaryReader br = new BinaryReader(hideRes)) {
						try {
							// format of resource is count, {idx}*
							int hideCount = br.ReadInt32();
							for (int nHide = 0; nHide < hideCount; nHide++) {
								int methodIdx = br.ReadInt32();
								// Indices come from the resource and must be valid handles; one
								// out of range aborts initialization through the catch below.
								Methods[methodIdx].HideAtRuntime = true;
							}
						} catch (Exception ex) {
							throw new RuntimeException("InitRuntimeModule: Failed to parse 'HideAtRuntime' attributes", ex);
						}
					}
				}

				// Set up the logger
				LogManager.Instance.LogEvent += RuntimeLogger.OnLogEvent;
				// Info is kept until the start message is written, then narrowed by the configured
				// level in the switch below.
				LogManager.Instance.FilterLevel = LogLevel.Info;
				RuntimeLogger.InitRuntimeLogger();

				if (callingAssembly == null) {
					throw new RuntimeException("InitRuntimeModule: CallingAssembly is null");
				}
				ExecutableName = ResolveAssemblyName(callingAssembly);
				string startedMessage = string.Format("Profiled application '{0}' started", ExecutableName);
				RuntimeLogLevel logLevel = RuntimeConfig.Instance.RuntimeModuleLogLevel;
				// In Remote mode the start message goes only to the remote profiler and the filter
				// level stays at Info.
				if (logLevel == RuntimeLogLevel.Remote) {
					Runtime.RemoteControl.PostMessage(LogLevel.Info, RuntimeLogger.Log.Zone + ":" + startedMessage);
				} else {
					RuntimeLogger.Log.Info(startedMessage);
				}

				// These level changes requires the RuntimeLogger to be already initialized
				switch (logLevel) {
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

				// Log common settings
				RuntimeLogger.Log.Info("Setting: FeatureEnabledStatistics={0}", RuntimeConfig.FeatureEnabledStatistics);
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
				RuntimeLogger.Log.Info("HiRes: {0}", DALRORO.Profiler.Common.HiResTimer.ToString());

				// importantConditionFalse is never cleared in this method, so this throw does not
				// run.
				if (!importantConditionFalse) throw new RuntimeException("This application was not successfully profiled. Run the profiler again and fix any reported errors.");
				Runtime.StartControlServer();
				RuntimeLogger.Log.Info("InitRuntimeModule completed");
			} catch (RuntimeException rex) {
				// RuntimeExceptions pass through as they are; anything else is wrapped so callers
				// see only RuntimeException.
				throw rex;
			} catch (Exception ex) {
				throw new RuntimeException("InitRuntimeModule failed", ex);
			} finally {
				// EnterMethod reads this flag without the lock, so it is set only now, also after a
				// failure, which is not retried.
				m_IsRuntimeModuleInitialized = true;
				Monitor.Exit(Methods);
			}
		}

		static string ResolveAssemblyName(Assembly asm) {
			// Path.GetFileName strips any directory part from the name; an empty name or a failure
			// gives "noname-assembly".
			AssemblyFullName fullName = new AssemblyFullName(asm.FullName); 
			if (!string.IsNullOrEmpty(fullName.Name)) {
				try {
					return Path.GetFileName(fullName.Name);
				} catch {
				}
			}
			return "noname-assembly";
		}

		static IList<string> m_DecodedNamesBuf = new List<string>();
		/// <summary>
		/// Tokens build up until a "." token; the first two are class and method name, the rest are
		/// parameter types. For example "A","Run","int","string","." registers "A.Run" with
		/// "int,string".
		/// </summary>
		static void OnNameDecoded(string name) {
			if (name != ".") {
				// Not dot, add to buffer
				m_DecodedNamesBuf.Add(name);
				return;
			}

			// Dot found, register method
			if (m_DecodedNamesBuf.Count < 2) {
				throw new RuntimeException("OnNameDecoded: only read {0} before dot", m_DecodedNamesBuf.Count);
			} 
			string className = m_DecodedNamesBuf[0];
			string methodName = m_DecodedNamesBuf[1];
			string paramStr = "";
			for (int i = 2; i < m_DecodedNamesBuf.Count; i++) {
				if (paramStr.Length > 0) {
					paramStr += ",";
				}
				paramStr += m_DecodedNamesBuf[i];
			}
			string fullName = string.Format("{0}.{1}", className, methodName);
			RegisterMethod(fullName, paramStr);
			m_DecodedNamesBuf.Clear();
		}

		static void RegisterMethod(string name, string parameters) {
			// The handle is the running count, so it matches the method's index in Methods.
			int methodHandle = MethodCount++;
			MethodInfo mi = new MethodInfo(name, parameters, methodHandle);
			Methods.Add(mi);
		}


	// -------------------------------- Runtime profiling -----------------

		public static void EnterMethod(int magic, int methodHandle) {
			// Injected calls pass int.MaxValue; any other value means the call came from an
			// assembly profiled in a different session.
			if (magic != int.MaxValue) {
				// session-id mismatch, not all assemblies have been profiled together
				// exit immediately to avoid crash
				RuntimeLogger.Log.Error("EnterMethod: mismatching magic={0:X8} for handle={1}", magic, methodHandle);
				throw new RuntimeException("Not all assembly-files have been profiled together. Run the profiler again on all your application's assembly-files.");
			}

			try {
			if (!m_IsRuntimeModuleInitialized) InitRuntimeModule(Assembly.GetCallingAssembly());

			// Get method and stack, then enter method
			ThreadCallStack tcs;
			try {
				// The stack is sized from MethodCount, so it is created only after initialization
				// has registered the methods.
				if (s_ThreadCallStack == null) s_ThreadCallStack = new ThreadCallStack(MethodCount);
				tcs = s_ThreadCallStack;
			} catch (InvalidOperationException) {
				// InvalidOperationException is thrown by ThreadStatic for non .NET Framework platforms.
				// We expect to loose profiling information for threads that are created by the platform - e.g. the Finalizer thread. 
				return;
			}
			CallStackFrame frame = new CallStackFrame();
			MethodInfo method = Methods[methodHandle];
			frame.Method = method;
			lock (method) { 
				// A thread appears once for each active frame of this method; LeaveMethod relies
				// on this to detect recursion.
				method.ActiveCalls.Insert(0, tcs); // add to start (for faster removal) 
			}
			if (method.HideAtRuntime) {
				// While the level is above zero, LeaveMethod records no timing or caller data for
				// this thread.
				tcs.HideAtRuntimeLevel++;
			}
			// The tick is read as late as possible so setup time is left out of the method's
			// elapsed time.
			frame.StartTick = HiResTimer.TickCount;		// close to method start
			tcs.CallStack.Push(frame);
			} catch (Exception ex) {
				RuntimeLogger.Log.Exception("EnterMethod", ex);
				throw;
			}
		}

		/// <summary>
		/// This must pair with EnterMethod on the same thread; a missing stack means nothing was
		/// entered here, so it returns.
		/// </summary>
		public static void LeaveMethod() {
			try {
			ThreadCallStack tcs;
			try {
				tcs = s_ThreadCallStack;
			} catch (InvalidOperationException) {
				// InvalidOperationException is thrown by ThreadStatic for non .NET Framework platforms.
				// We expect to loose profiling information for threads that are created by the platform - e.g. the Finalizer thread. 
				return;
			}
			if (tcs == null) {
				return;
			}
			CallStackFrame frame = tcs.CallStack.Pop();	// frame for method ending
			MethodInfo method = frame.Method;
			if (tcs.HideAtRuntimeLevel == 0) {
				lock (method) {
					int methodElapsed = HiResTimer.TickCount - frame.StartTick; // time now for method ending, close to method end

					// Peek assumes a caller frame is still on the stack; the outermost
					// instrumented method has no parent.
					CallStackFrame parentFrame = tcs.CallStack.Peek();	// frame for calling method
					MethodInfo caller = parentFrame.Method;

					MethodCaller proto;
					if (!method.CalledBy.TryGetValue(caller, out proto)) {
						proto = new MethodCaller(caller);
						method.CalledBy.Add(caller, proto);
					}

					// Update approx min/max
					if (methodElapsed > method.MaxTotalElapsed) { method.MaxTotalElapsed = methodElapsed; }
					if (methodElapsed < method.MinTotalElapsed) { method.MinTotalElapsed = methodElapsed; }
					// Self time is total time minus the time spent in instrumented children, as
					// collected in ChildElapsed.
					int methodSelf = methodElapsed - frame.ChildElapsed;
					if (methodSelf > method.MaxSelfElapsed) { method.MaxSelfElapsed = methodSelf; }
					if (methodSelf < method.MinSelfElapsed) { method.MinSelfElapsed = methodSelf; }

					method.ActiveCalls.Remove(tcs);
					// If this is a recursion, don't count the time again
					if (method.ActiveCalls.Contains(tcs)) {
						methodElapsed = 0;
					}

					// Add update caller info
					proto.Calls++;
					proto.Elapsed += methodElapsed;
					parentFrame.ChildElapsed += methodElapsed;
				}
			} else {
				lock(method) {
					method.ActiveCalls.Remove(tcs);
				}
			}

			if (method.HideAtRuntime) {
				tcs.HideAtRuntimeLevel--;
			}
			} catch (Exception ex) {
				RuntimeLogger.Log.Exception("LeaveMethod", ex);
				throw;
			}
		}

		/// <summary>
		/// Used for methods that are counted but not timed: it counts the call for the current
		/// caller and pushes no frame.
		/// </summary>
		public static void EnterLeaveMethod(int magic, int methodHandle) {
			if (magic != int.MaxValue) {
				// session-id mismatch, not all assemblies have been profiled together
				// exit immediately to avoid crash
				RuntimeLogger.Log.Error("EnterLeaveMethod: mismatching magic={0:X8} for handle={1}", magic, methodHandle);
				throw new RuntimeException("Not all assembly-files have been profiled together. Run the profiler again on all your application's assembly-files.");
			}

			try {
				if (!m_IsRuntimeModuleInitialized) InitRuntimeModule(Assembly.GetCallingAssembly());

				// Get thread-data
				ThreadCallStack tcs;
				try {
					if (s_ThreadCallStack == null) s_ThreadCallStack = new ThreadCallStack(MethodCount);
					tcs = s_ThreadCallStack;
				} catch (InvalidOperationException) {
					// InvalidOperationException is thrown by ThreadStatic for non .NET Framework platforms.
					// We expect to loose profiling information for threads that are created by the platform - e.g. the Finalizer thread. 
					return;
				}
				// Update calltree-node
				if (tcs.HideAtRuntimeLevel == 0) {
					// Get caller
					MethodInfo caller = tcs.CallStack.Peek().Method;

					// No timestamp available, and no code from one instruction to another, call-counts must be ok
					// Get method
					MethodInfo method = Methods[methodHandle];
					lock (method) {
						// Get tree-node for caller
						MethodCaller proto;
						if (!method.CalledBy.TryGetValue(caller, out proto)) {
							proto = new MethodCaller(caller);
							method.CalledBy.Add(caller, proto);
						}

						// Set min-timestamp to keep statistics in sync
						method.MinTotalElapsed = 0;
						method.MinSelfElapsed = 0;

						// Update calltree-node
						proto.Calls++;
					}
				}
			} catch (Exception ex) {
				RuntimeLogger.Log.Exception("EnterLeaveMethod", ex);
				throw;
			}
		}

// -------------------------------- Runtime snapshots -----------------

		internal static string GenerateUniqueReportFilename() {
			// Uses second precision plus six random letters, so two reports within the same second
			// get different names.
			DateTime now = DateTime.Now;
			string timestamp = now.ToString("yyyyMMdd-HHmmss");
			string random = "";
			for(int i = 0; i < 6; i++) {
				// Add random lowercase letters
				// Random is not thread-safe, and a snapshot and a remote command can get here at once.
				lock (m_Randomizer)
					random += "abcdefghijklmnopqrstuvwxyz"[m_Randomizer.Next("abcdefghijklmnopqrstuvwxyz".Length)];
			}
			return string.Format("profile-{0}-{1}-{2}.{3}", ExecutableName, timestamp, random, ReportInfo.Extension);
		}

		// Methods called by injected code
		public static void TakeSnapshotAtMain() {
			TakeSnapshot(AutoSnapshotFlag.Main);
		}

		public static void TakeSnapshotAtOnStop() {
			TakeSnapshot(AutoSnapshotFlag.OnStop);
		}

		public static void TakeSnapshotAtApplicationEnd() {
			TakeSnapshot(AutoSnapshotFlag.ApplicationEnd);
		}

		static object s_TakeSnapshotLock = new object();
		static int s_TakeSnapshotMaxWait = 4000;
		static int s_TakeSnapshotWaitInterval = 200;
		static IList<string> s_TakeSnapshotPending = new List<string>();
		static object s_TakeSnapshotPendingLock = new object();

		static void TakeSnapshot(AutoSnapshotFlag snapshot) {
			// Snapshots are serialized; a second caller blocks until the first has finished
			// waiting.
			lock (s_TakeSnapshotLock) {		// only a single thread per process can write an automatic snapshot at the same time
				bool remoteControlConnected = Runtime.RemoteControl.IsConnected;

				// Request snapshot and wait for it to be posted
				string filename = Private.GenerateUniqueReportFilename();
				string origin = snapshot.ToString();
				lock (s_TakeSnapshotPendingLock)
					s_TakeSnapshotPending.Add(filename);
				Runtime.TakeProfileSnapshot(filename, true, origin, OnSnapshotCompleted);
				if (remoteControlConnected) {
					// Polls every 200 ms. After 4000 ms the entry is removed by force, so the next
					// check leaves the loop.
					for (int accWait = 0; ; accWait += s_TakeSnapshotWaitInterval) {
						if (accWait >= s_TakeSnapshotMaxWait) {
							// give up waiting
							OnSnapshotCompleted(filename);
						}
						lock (s_TakeSnapshotPendingLock) {		// watch out for competing thread when clearing the pending list
							if (!s_TakeSnapshotPending.Contains(filename)) break;
						}
						Thread.Sleep(s_TakeSnapshotWaitInterval);
					}
				} else {
					// With no remote profiler connected there is nothing to wait for, so the
					// request is completed at once.
					OnSnapshotCompleted(filename);
				}
				RuntimeLogger.Log.Info("TakeSnapshot completed, origin={0} wait={1} filename={2}", origin, remoteControlConnected, filename);
			}
		}

		/// <summary>
		/// Called by the snapshot machinery, or by the timeout above; removal under the lock ends
		/// the wait loop.
		/// </summary>
		static void OnSnapshotCompleted(string filename) {
			RuntimeLogger.Log.Info("OnSnapshotCompleted");
			lock (s_TakeSnapshotPendingLock) {
				s_TakeSnapshotPending.Remove(filename);
			}
		}
	}
}
