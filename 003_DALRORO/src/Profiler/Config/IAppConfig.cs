/*
 * Declares the profiler's settings and the enums they use; the interface has only getters, so a
 * caller can read a configuration but not change it through this contract.
 */
using System;
using DALRORO.SigningUtilities;
using DALRORO.AssemblyInjector.Engine.Common;

namespace DALRORO.Profiler.Config
{
	/// <summary>
	/// Values are separate bits and can be combined: Main | ApplicationEnd is 1 + 4 = 5, and (flags
	/// &amp; OnStop) != 0 tests for OnStop.
	/// </summary>
	[FlagsAttribute]
	public enum AutoSnapshotFlag
	{
		Main = 1,
		OnStop = 2,
		ApplicationEnd = 4
	}

	public enum MethodAction
	{
		Skip,
		CallCount,
		Normal,
	}

	public enum RuntimeLogLevel
	{
		Off,
		Errors, 
		All,
		Remote,
	}

	/// <summary>
	/// Main configuration of Profiler
	/// </summary>
	public interface IAppConfig
	{
		string OutputFolder { get; }
		string ReportFolderNetFull { get; }
		string ReportFolderNetCF { get; }

		AutoSnapshotFlag AutoSnapshot { get; }

		MethodAction TinyMethodAction { get; }

		string ServerControlHost { get; }
		int ServerControlPort { get; }

		RuntimeLogLevel RuntimeModuleLogLevel { get; }

		ExcludeFileList ExcludeFiles { get; }

		SigningSettingList SignActions { get; }

		AssemblyType AppType { get; }
		
		bool InputFolderOK { get; }
	}
}
