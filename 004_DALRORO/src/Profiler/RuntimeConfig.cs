/*
 * Supplies the profiler's settings as fixed in-code values behind the IAppConfig interface,
 * exposed through a single lazily created instance that Runtime and ControlServer read.
 */
using System;
using DALRORO.Profiler.Config;

namespace DALRORO.Profiler
{
    /// <summary>
    /// Quick access to the config object
    /// </summary>
    public class RuntimeConfig : IAppConfig
    {
        /// <summary>
        /// The explicit static constructor keeps Nested from being marked beforefieldinit, so the
        /// RuntimeConfig instance is created on the first read of Instance rather than earlier.
        /// </summary>
        private class Nested
        {
            static Nested() { }
            internal static readonly IAppConfig Instance = new RuntimeConfig();
        }
        public static IAppConfig Instance { get { return Nested.Instance; } }
        private RuntimeConfig() { }

        #region Config settings

        static string s_OutputFolder = "$(AppDir)-Profiled";
        public string OutputFolder
        {
            get { return s_OutputFolder; }
        }

        /// <summary>
        /// Runtime.ReportFolder picks this folder unless the platform is WinCE, where it uses
        /// ReportFolderNetCF instead; this class returns the $(...) placeholders unexpanded.
        /// </summary>
        static string s_ReportFolderNetFull = "$(SystemRoot)\\Temp\\DALROROProfilerLogs";
        public string ReportFolderNetFull
        {
            get { return s_ReportFolderNetFull; }
        }

        static string s_ReportFolderNetCF = "\\Temp\\DALROROProfilerLogs";
        public string ReportFolderNetCF
        {
            get { return s_ReportFolderNetCF; }
        }

        static AutoSnapshotFlag s_AutoSnapshot = 
            AutoSnapshotFlag.Main | 
            AutoSnapshotFlag.OnStop | 
            AutoSnapshotFlag.ApplicationEnd;
        public AutoSnapshotFlag AutoSnapshot
        {
            get { return s_AutoSnapshot; }
        }

        static MethodAction s_TinyMethodAction = MethodAction.Skip;
        public MethodAction TinyMethodAction
        {
            get { return s_TinyMethodAction; }
        }

        /// <summary>
        /// When true, Runtime.TakeProfileSnapshot pushes every saved report through the control
        /// server instead of calling its completion handler directly.
        /// </summary>
        static Boolean s_RuntimeControlEnabled = true;
        public Boolean RuntimeControlEnabled
        {
            get { return s_RuntimeControlEnabled; }
        }

        static Int32 s_RuntimeControlPort = 3947;
        public Int32 RuntimeControlPort
        {
            get { return s_RuntimeControlPort; }
        }

		static RuntimeLogLevel s_RuntimeModuleLogLevel = RuntimeLogLevel.Errors;
		public RuntimeLogLevel RuntimeModuleLogLevel
		{
			get { return s_RuntimeModuleLogLevel; }
		}

        /// <summary>
        /// Each read returns a new list, so nothing added to a returned list is seen by later
        /// reads.
        /// </summary>
        public ExcludeFileList ExcludeFiles
        {
            get { return new ExcludeFileList(); }
        }
        public SigningSettingList SignActions
        {
            get { return new SigningSettingList(); }
        }

        #endregion

        /// <summary>
        /// Version of the profile report format.
        /// </summary>
        public static Int32 ReportVersion = 2;
    }
}
