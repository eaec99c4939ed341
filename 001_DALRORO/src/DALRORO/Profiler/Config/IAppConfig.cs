/*
 * Declares the read-only settings a profiler run reads, along with the enums those settings use.
 * Every member is a getter only, so each implementation decides where the values come from.
 */
using System;
using System.IO;
using DALRORO.SigningUtilities;
using DALRORO.AssemblyInjector.Engine.Common;

namespace DALRORO.Profiler.Config
{
    /// <summary>
    /// The values are distinct powers of two, so snapshot triggers combine: Main | OnStop is 3.
    /// </summary>
    [Flags]
    public enum AutoSnapshotFlag { Main = 1, OnStop = 2, ApplicationEnd = 4 }

    public enum MethodAction { Skip, CallCount, Normal }

    public enum RuntimeLogLevel { Off, Errors, All, Remote }

    public interface IAppConfig
    {

        #region Path settings

        string OutputFolder { get; }
        string ReportFolderNetFull { get; }
        string ReportFolderNetCF { get;}

        AutoSnapshotFlag AutoSnapshot { get ;}

        MethodAction TinyMethodAction { get;}

        string ServerControlHost { get; }
        int ServerControlPort { get; }
        RuntimeLogLevel RuntimeModuleLogLevel { get; }
        ExcludeFileList ExcludeFiles { get; }

        SigningSettingList SignActions { get; }

        AssemblyType AppType { get; }

        bool InputFolderOK { get; }

        #endregion
    }

}
