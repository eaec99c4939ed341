using System;
using System.Collections.Generic;
using DALRORO.AssemblyInjector.Engine.Common;
using DALRORO.SigningUtilities;

namespace DALRORO.Profiler.Config
{
  /// <summary>
  /// This class represents the configuration settings for the profiler session
  /// </summary>
  public class AppConfig : IAppConfig
  {
    #region Private fields
    /// <summary>
    /// Holds the version read from a stored config; it stays 0 when the stored data carried no
    /// version, which Sanitize treats as the oldest format.
    /// </summary>
    private int SerializedVersion = 0;
    private string outputFolder;
    private string reportFolderNetFull;
    private string reportFolderNetCF;
    private AutoSnapshotFlag autoSnapshot;
    private MethodAction tinyMethodAction;
    private string serverControlHost;
    private int serverControlPort;
    private RuntimeLogLevel runtimeModuleLogLevel;
    private ExcludeFileList excludeFiles;
    private SigningSettingList signActions;
    private AssemblyType appType;
    private bool inputFolderOK;
    #endregion

    /// <summary>
    /// The getter always reports the current format 2 while the setter records the stored version,
    /// so writing a config stamps it 2 and reading one keeps the old number for Sanitize.
    /// </summary>
    public int Version { get { return 2; } set { SerializedVersion = value; } }
    /// <summary>
    /// The location of the profiled application
    /// </summary>
		public string OutputFolder { 
      get { return this.outputFolder; }
			set { this.outputFolder = value; }
		}

    /// <summary>
    /// The location of the profiler report, if the application is .NET Full framework
    /// </summary>
		public string ReportFolderNetFull { 
      get { return this.reportFolderNetFull; }
			set { this.reportFolderNetFull = value; }
		}

    /// <summary>
    /// The location of the profiler report, if the application is .NET Compact Framework
    /// </summary>
		public string ReportFolderNetCF { 
      get { return this.reportFolderNetCF; }
			set { this.reportFolderNetCF = value; }
		}

    /// <summary>
    /// The should/should not automatically update snapshot on shutdown or when unloadding of Appdomains
    /// </summary>
    public AutoSnapshotFlag AutoSnapshot
    {
      get { return this.autoSnapshot; }
      set { this.autoSnapshot = value; }
    }
    
    /// <summary>
    /// Handling of 'tiny methods'
    /// </summary>
    public MethodAction TinyMethodAction
    {
      get { return this.tinyMethodAction; }
      set { this.tinyMethodAction = value; }
    }

    /// <summary>
    /// Host to use for connection to profiling control interface
    /// </summary>
    public string ServerControlHost
    {
        get { return serverControlHost; }
        set { serverControlHost = value; }
    }

    /// <summary>
    /// Port to use for connection to profiling control interface
    /// </summary>
    public int ServerControlPort
    {
      get { return this.serverControlPort; }
      set { this.serverControlPort = value; }
    }
    
    /// <summary>
    /// LogLevel for the profiler RuntimeModule
    /// </summary>
    public RuntimeLogLevel RuntimeModuleLogLevel
    {
      get { return this.runtimeModuleLogLevel; }
      set { this.runtimeModuleLogLevel = value; }
    }

    /// <summary>
    /// List of files (including dependencies) that should not be processed by the engine
    /// </summary>
    public ExcludeFileList ExcludeFiles
    {
      get { return excludeFiles; }
      set { excludeFiles = value; }
    }

    /// <summary>
    /// Action to take with public keys and keypairs
    /// </summary>
    public SigningSettingList SignActions
    {
      get { return signActions; }
      set {signActions = value; }
    }

    /// <summary>
    /// Type of application
    /// </summary>
    public AssemblyType AppType
    {
      get { return appType; }
      set { appType = value; }
    }

    /// <summary>
    /// Is the input-location valid
    /// </summary>
    public bool InputFolderOK
    {
      get { return inputFolderOK; }
      set { inputFolderOK = value; }
    }

    /// <summary>
    /// Copies all values in src to dst
    /// </summary>
    public static void Copy(IAppConfig src, AppConfig dst)
    {
      // Strings and enums are assigned directly, while the two lists are cloned so later edits to
      // dst do not change src; src's lists must not be null.
      dst.OutputFolder = src.OutputFolder;
      dst.ReportFolderNetFull = src.ReportFolderNetFull;
      dst.ReportFolderNetCF = src.ReportFolderNetCF;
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
    /// Sanitizes missing config-values with defaults, so we are able to unpack older configfiles and apply read fields
    /// </summary>
    public static void Sanitize(AppConfig config)
    {
      // Upgrades run only for older stored versions; version 0 rewrites the old default output
      // folder, version 1 clears the control host, then the version is stamped current so this
      // step runs once.
      if (config.SerializedVersion < config.Version)
      {
        //Sanitize old OutputFolder setting
        if (config.SerializedVersion == 0 && config.OutputFolder == "$(AppDir)-Profiled")
          config.OutputFolder = "$(AppDir)";
        if (config.SerializedVersion == 1)
          config.ServerControlHost = "";
        config.SerializedVersion = config.Version;
      }
      //Sanitize against empty strings
      if (String.IsNullOrEmpty(config.OutputFolder))
        config.OutputFolder = RuntimeConfig.Instance.OutputFolder;
      if (String.IsNullOrEmpty(config.ReportFolderNetFull))
        config.ReportFolderNetFull = RuntimeConfig.Instance.ReportFolderNetFull;
      if (String.IsNullOrEmpty(config.ReportFolderNetCF))
        config.ReportFolderNetCF = RuntimeConfig.Instance.ReportFolderNetCF;
      if (config.ServerControlPort == 0)
        config.ServerControlPort = RuntimeConfig.Instance.ServerControlPort;
    }


    /// <summary>
    /// Every string and list field is compared with Equals on this instance, so a null field here
    /// throws rather than returning false; non-IAppConfig objects fall back to reference equality.
    /// </summary>
    public override bool Equals(object obj)
    {
      if (obj == null) return false;
      if (!(obj is IAppConfig)) return base.Equals(obj);

      IAppConfig other = obj as IAppConfig;
      if (!OutputFolder.Equals(other.OutputFolder)) return false;
      if (!ReportFolderNetFull.Equals(other.ReportFolderNetFull)) return false;
      if (!ReportFolderNetCF.Equals(other.ReportFolderNetCF)) return false;
      if (!AutoSnapshot.Equals(other.AutoSnapshot)) return false;
      if (!TinyMethodAction.Equals(other.TinyMethodAction)) return false;
      if (!ServerControlHost.Equals(other.ServerControlHost)) return false;
      if (!ServerControlPort.Equals(other.ServerControlPort)) return false;
      if (!RuntimeModuleLogLevel.Equals(other.RuntimeModuleLogLevel)) return false;
      if (!ExcludeFiles.Equals(other.ExcludeFiles)) return false;
      if (!SignActions.Equals(other.SignActions)) return false;
      if (!AppType.Equals(other.AppType)) return false;
      if (!InputFolderOK.Equals(other.InputFolderOK)) return false;
      return true;
    }

    /// <summary>
    /// Built from a value that Equals compares, so equal configs hash alike.
    /// </summary>
    public override int GetHashCode()
    {
      return ServerControlPort;
    }
  }
}
