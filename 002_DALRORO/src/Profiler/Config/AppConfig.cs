using DALRORO.AssemblyInjector.Engine.Common;
using DALRORO.Profiler;
using DALRORO.Profiler.Config;
using System;
using DALRORO.SigningUtilities;
using System.IO.IsolatedStorage;

namespace DALRORO.Profiler.Config
{
	/// <summary>
	/// AppConfig contains AppConfig properties.
	/// </summary>		
	/// Internal! No localized strings!
	public class AppConfig : IAppConfig {
		#region Serialized

		/// <summary>
		/// This holds the version read from storage, while Version always reports 2. The setter of
		/// Version lets deserialization record the stored value here.
		/// </summary>
		private int SerializedVersion;

		/// <summary>
		/// Gets or sets the Version.
		/// </summary>
		public int Version { get { return 2;} set { SerializedVersion = value; } }
		/// <summary>
		/// Gets or sets the OutputFolder.
		/// </summary>
		public string OutputFolder { get; set; }


		/// <summary>
		/// Gets or sets the ReportFolderNetFull.
		/// </summary>
		public string ReportFolderNetFull { get; set; }

		/// <summary>
		/// Gets or sets the ReportFolderNetCF.
		/// </summary>
		public string ReportFolderNetCF { get; set; }

		/// <summary>
		/// Gets or sets the AutoSnapshot.
		/// </summary>
		public AutoSnapshotFlag AutoSnapshot { get; set; }

		/// <summary>
		/// Gets or sets the TinyMethodAction.
		/// </summary>
		public MethodAction TinyMethodAction { get; set; }

		/// <summary>
		/// Gets or sets the ServerControlHost.
		/// </summary>
		public string ServerControlHost { get; set; }

		/// <summary>
		/// Gets or sets the ServerControlPort.
		/// </summary>
		public int ServerControlPort { get; set; }

		/// <summary>
		/// Gets or sets the RuntimeModuleLogLevel.
		/// </summary>
		public RuntimeLogLevel RuntimeModuleLogLevel { get; set; }
		/// <summary>
		/// Gets or sets the ExcludeFiles.
		/// </summary>
		public ExcludeFileList ExcludeFiles { get; set; }				
		/// <summary>
		/// Gets or sets the SignActions.
		/// </summary>
		public SigningSettingList SignActions { get; set; }
		
		/// <summary>
		/// Gets or sets the 'AppType'.
		/// </summary>
		public AssemblyType AppType { get; set; }

		/// <summary>
		/// Gets or sets the 'InputFolderOK'.
		/// </summary>
		public bool InputFolderOK { get; set; }
		#endregion

		#region Common methods

		/// <summary>
		/// ExcludeFiles and SignActions are cloned, so dst can change its lists without affecting
		/// src. Both must be non-null in src. SerializedVersion is not copied.
		/// </summary>
		public static void Copy(IAppConfig src, AppConfig dst)
		{
			dst.OutputFolder=src.OutputFolder;
			dst.ReportFolderNetFull=src.ReportFolderNetFull;
			dst.ReportFolderNetCF=src.ReportFolderNetCF;
			dst.AutoSnapshot = src.AutoSnapshot;
			dst.TinyMethodAction = src.TinyMethodAction;
			dst.ServerControlHost = src.ServerControlHost;
			dst.ServerControlPort = src.ServerControlPort;
			dst.RuntimeModuleLogLevel = src.RuntimeModuleLogLevel;			
			dst.ExcludeFiles = src.ExcludeFiles.Clone();
			dst.SignActions = src.SignActions.Clone();
			dst.AppType = src.AppType;
			dst.InputFolderOK = src.InputFolderOK;
		}

		/// <summary>
		/// Upgrades a config stored under an older version, then fills empty folders and a zero
		/// port from RuntimeConfig.Instance.
		/// </summary>
		public static void Sanitize(AppConfig config)
		{
			// Version is always 2, so configs stored as 0 (including a missing value) or 1 go
			// through this block once. After that SerializedVersion equals 2 and the block is
			// skipped.
			if ( config.SerializedVersion < config.Version )
			{
				// Upgrading from version 0
				if ( config.SerializedVersion == 0 &&
					 config.OutputFolder == "$(AppDir)-Profiled" )
				{
					// Only the exact string "$(AppDir)-Profiled" from version 0 is rewritten.
					// Other folders are kept.
					config.OutputFolder = "$(AppDir)";
				}
				// Upgrading from version 1
				if ( config.SerializedVersion == 1 )
				{
					// ServerControlHost is not defaulted below, so an upgraded version 1 config
					// keeps this empty host.
					config.ServerControlHost = "";
				}
				config.SerializedVersion = config.Version;
			}

			// The defaults run after the upgrade, so a folder emptied by an upgrade step would
			// also be refilled here.
			if ( string.IsNullOrEmpty( config.OutputFolder ) ) {
				config.OutputFolder = RuntimeConfig.Instance.OutputFolder;
			}
			if ( string.IsNullOrEmpty( config.ReportFolderNetFull ) ) {
			    config.ReportFolderNetFull = RuntimeConfig.Instance.ReportFolderNetFull;
			}
			if ( string.IsNullOrEmpty( config.ReportFolderNetCF ) ) {
			    config.ReportFolderNetCF = RuntimeConfig.Instance.ReportFolderNetCF;
			}
			// A port of 0 counts as unset.
			if ( config.ServerControlPort == 0 ) {
			    config.ServerControlPort = RuntimeConfig.Instance.ServerControlPort;
			}
		}

		/// <summary>
		/// Serves as a hash function for a particular type. <see cref="M:AppConfig.GetHashCode"/> is suitable for use in hashing algorithms and data structures like a hash table.
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="T:AppConfig"></see>.
		/// </returns>
		public override int GetHashCode() {
			// Built from a value that Equals compares, so equal configs hash alike.
			return ServerControlPort;
		}

		/// <summary>
		/// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"></see>.
		/// </summary>
		/// <param name="obj">The <see cref="T:System.Object"/> to compare with the current <see cref="T:System.Object"></see>.</param>
		/// <returns>
		/// true if the specified object is equal to the current object; otherwise, false.
		/// </returns>
		public override bool Equals(object obj) {
			if (obj==null) return false;
			// Objects that are not IAppConfig fall back to reference equality.
			if (!(obj is IAppConfig)) return base.Equals(obj);

			var other=obj as IAppConfig;
			// Strings are compared ordinally and case-sensitively through this instance's values.
			// OutputFolder, both report folders and ServerControlHost must therefore be non-null
			// here, or a NullReferenceException follows.
			if (!OutputFolder.Equals(other.OutputFolder)) return false;
            if (!ReportFolderNetFull.Equals(other.ReportFolderNetFull)) return false;
            if (!ReportFolderNetCF.Equals(other.ReportFolderNetCF)) return false;
			if (!AutoSnapshot.Equals(other.AutoSnapshot)) return false;
			if (!TinyMethodAction.Equals(other.TinyMethodAction)) return false;
			if (!ServerControlHost.Equals(other.ServerControlHost)) return false;
			if (!ServerControlPort.Equals(other.ServerControlPort)) return false;
			if (!RuntimeModuleLogLevel.Equals(other.RuntimeModuleLogLevel)) return false;			
			// List equality depends on the Equals of ExcludeFileList and SigningSettingList.
			if (!ExcludeFiles.Equals(other.ExcludeFiles)) return false;
			if (!SignActions.Equals(other.SignActions)) return false;			
			if (!AppType.Equals(other.AppType)) return false;
			if (!InputFolderOK.Equals(other.InputFolderOK)) return false;

			return true;				
		}

		
		#endregion
	}
}
