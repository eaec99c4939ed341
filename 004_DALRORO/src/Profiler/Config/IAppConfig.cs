/*
 * Read-only settings: output and report folders, automatic snapshot flags, tiny-method handling,
 * excluded files, signing rules, and runtime control port and log level.
 */
namespace DALRORO.Profiler.Config
{
	public interface IAppConfig
	{
		string OutputFolder { get; }

		string ReportFolderNetFull { get; }

		string ReportFolderNetCF { get; }

		/// <summary>
		/// May hold several AutoSnapshotFlag bits at once.
		/// </summary>
		AutoSnapshotFlag AutoSnapshot { get; }

		MethodAction TinyMethodAction { get; }

		ExcludeFileList ExcludeFiles { get; }

		SigningSettingList SignActions { get; }

		bool RuntimeControlEnabled { get; }

		int RuntimeControlPort { get; }

		RuntimeLogLevel RuntimeModuleLogLevel { get; }
	}
}
