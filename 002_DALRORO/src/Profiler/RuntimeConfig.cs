/*
 * Supplies the profiled application's runtime settings as fixed defaults held in static fields.
 * These are exposed through a single IAppConfig instance that is created lazily. The instance
 * properties only read those fields. InitRuntimeModule takes its log level from here and logs each
 * of these settings at startup.
 */
using System;

using DALRORO.Profiler.Config;
using DALRORO.AssemblyInjector.Engine.Common;
using DALRORO.SigningUtilities;

namespace DALRORO.Profiler {
	public class RuntimeConfig : IAppConfig {

		static string s_OutputFolder = @"$(AppDir)";
		static string s_ReportFolderNetFull = @"$(SystemRoot)\Temp\DALROROProfilerLogs";
		static string s_ReportFolderNetCF = @"\Temp\DALROROProfilerLogs";
		/// <summary>
		/// One flag for each automatic snapshot point; all three are set by default.
		/// </summary>
		static AutoSnapshotFlag s_AutoSnapshot = AutoSnapshotFlag.Main | AutoSnapshotFlag.OnStop | AutoSnapshotFlag.ApplicationEnd;
		static MethodAction s_TinyMethodAction = MethodAction.Skip;
		static string s_ServerControlHost = "";
		static int s_ServerControlPort = 4515;
		/// <summary>
		/// With Errors, InitRuntimeModule sets the log filter to Error once the runtime logger is
		/// up.
		/// </summary>
		static RuntimeLogLevel s_RuntimeModuleLogLevel = RuntimeLogLevel.Errors;
		static AssemblyType s_AppType = AssemblyType.FullNet; 
		static bool s_InputFolderOK = true;
		static string s_EngineVersion = "(unknown)";

		/// <summary>
		/// With None, FeatureEnabledStatistics below returns false.
		/// </summary>
		static RuntimeBehaviorFlags s_RuntimeBehavior = RuntimeBehaviorFlags.None;

		public static string RemoteAgentRequestID = "04895AC7-8C91-4f0d-8B63-42C69774EFB0";
		public static string RemoteAgentObserveID = "BBE1AEBF-04E6-434b-9963-FFADE29C6D96";
		public static int ReportVersion = 3;

		// Version of Engine that injected the destination IL-injection
		public static string EngineVersion {
			get {
				return s_EngineVersion;
			}
		}

		// Feature enabled: global tree-level
		public static bool FeatureEnabledStatistics {
			get {
				return (s_RuntimeBehavior & RuntimeBehaviorFlags.FeatureEnabledStatistics) != 0;
			}
		}

		#region Singleton

		class Nested {
			// Explicit static constructor to tell C# compiler not to mark type as before field init.
			static Nested() { }

			/// <summary>
			/// The empty static constructor keeps Nested from being initialized early, so the
			/// config is created on the first read of Instance.
			/// </summary>
			internal static readonly IAppConfig Instance = new RuntimeConfig();
		}

		public static IAppConfig Instance {
			get { return Nested.Instance; }
		}

		private RuntimeConfig() {
		}
		#endregion

		#region IAppConfig Members

		public string OutputFolder {
			get { return s_OutputFolder; }
		}

		public string ReportFolderNetFull {
			get { return s_ReportFolderNetFull; }
		}

		public string ReportFolderNetCF {
			get { return s_ReportFolderNetCF; }
		}

		public AutoSnapshotFlag AutoSnapshot {
			get { return s_AutoSnapshot; }
		}

		public MethodAction TinyMethodAction {
			get { return s_TinyMethodAction; }
		}

		public string ServerControlHost {
			get { return s_ServerControlHost; }
		}

		public int ServerControlPort {
			get { return s_ServerControlPort; }
		}

		public RuntimeLogLevel RuntimeModuleLogLevel {
			get { return s_RuntimeModuleLogLevel; }
		}

		/// <summary>
		/// Returns a new empty list on every read, so changes made to the result are never kept.
		/// SignActions works the same way.
		/// </summary>
		public ExcludeFileList ExcludeFiles {
			get { return new ExcludeFileList(); }
		}

		public SigningSettingList SignActions {
			get { return new SigningSettingList(); }
		}

		public AssemblyType AppType {
			get {
				return s_AppType;
			}
		}

		public bool InputFolderOK {
			get { return s_InputFolderOK; }
		}
		#endregion
	}
}
