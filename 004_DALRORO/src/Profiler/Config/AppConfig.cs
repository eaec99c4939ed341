/*
 * Holds the profiler's application settings as an XML-serializable object under a config root
 * element, with helpers to copy, repair and compare them. Copy reads from any IAppConfig and gives
 * the destination its own cloned exclude and signing lists, while strings and enum values are
 * assigned directly. Sanitize is meant to run after loading and fills empty folders and a zero
 * port from RuntimeConfig.Instance. Equals compares every setting except Version and hands the two
 * lists to their own order-insensitive Equals.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace DALRORO.Profiler.Config
{
    [Serializable]
    [XmlRoot(ElementName = "config")]
    public class AppConfig : IAppConfig
    {
        /// <summary>
        /// Written as an attribute of the root element. Because the setter discards what is read, a
        /// file with any version number loads back as 1.
        /// </summary>
        [XmlAttribute]
        public int Version
        {
            get
            {
                // Always writes 1. The empty setter lets XmlSerializer write the attribute.
                return 1;
            }
            set { }
        }

        public string OutputFolder
        {
            get;
            set;
        }


        public string ReportFolderNetFull
        {
            get;
            set;
        }

        public string ReportFolderNetCF
        {
            get;
            set;
        }

        public AutoSnapshotFlag AutoSnapshot
        {
            get;
            set;
        }

        public MethodAction TinyMethodAction
        {
            get;
            set;
        }

        public bool RuntimeControlEnabled
        {
            get;
            set;
        }

        public int RuntimeControlPort
        {
            get;
            set;
        }

        public RuntimeLogLevel RuntimeModuleLogLevel
        {
            get;
            set;
        }

        /// <summary>
        /// Each entry is written as an ExcludeFile element inside the array element named after the
        /// property.
        /// </summary>
        [XmlArrayItem(ElementName="ExcludeFile")]
        public ExcludeFileList ExcludeFiles
        {
            get;
            set;
        }

        /// <summary>
        /// Each setting is written as a SignAction element, and its fields become that element's
        /// attributes.
        /// </summary>
        [XmlArrayItem(ElementName="SignAction")]
        public SigningSettingList SignActions
        {
            get;
            set;
        }

        /// <summary>
        /// Version is not copied because it is fixed. src must have non-null lists, since Clone is
        /// called on both of them. After the copy, dst shares no list object with src, so editing
        /// dst's lists leaves src unchanged.
        /// </summary>
        public static void Copy(IAppConfig src, AppConfig dst)
        {
            dst.OutputFolder = src.OutputFolder;
            dst.ReportFolderNetFull = src.ReportFolderNetFull;
            dst.ReportFolderNetCF = src.ReportFolderNetCF;
            dst.AutoSnapshot = src.AutoSnapshot;
            dst.TinyMethodAction = src.TinyMethodAction;
            dst.RuntimeControlEnabled = src.RuntimeControlEnabled;
            dst.RuntimeControlPort = src.RuntimeControlPort;
            dst.RuntimeModuleLogLevel = src.RuntimeModuleLogLevel;
            dst.ExcludeFiles = src.ExcludeFiles.Clone();
            dst.SignActions = src.SignActions.Clone();
        }

        public static void Sanitize(AppConfig config)
        {
            // Sanitize the configuration after loading it in order to reset mandatory values
            // of the config. Members missing from an older config get the current defaults.

            if (String.IsNullOrEmpty(config.OutputFolder))
            {
                config.OutputFolder = RuntimeConfig.Instance.OutputFolder;
            }

            if (String.IsNullOrEmpty(config.ReportFolderNetFull))
            {
                config.ReportFolderNetFull = RuntimeConfig.Instance.ReportFolderNetFull;
            }

            if (String.IsNullOrEmpty(config.ReportFolderNetCF))
            {
                config.ReportFolderNetCF = RuntimeConfig.Instance.ReportFolderNetCF;
            }

            // Zero counts as unset, so a saved port of 0 is replaced by the runtime default.
            // Settings not checked here, such as AutoSnapshot, are left as loaded.
            if (config.RuntimeControlPort == 0)
            {
                config.RuntimeControlPort = RuntimeConfig.Instance.RuntimeControlPort;
            }
        }

        /// <summary>
        /// Any IAppConfig can compare equal, not only an AppConfig. Objects of other types fall
        /// back to base.Equals, which is reference equality. Settings are checked in declaration
        /// order and the method returns false at the first difference. Folders use string Equals,
        /// which is ordinal, so paths that differ only in case are unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (!(obj is IAppConfig))
            {
                return base.Equals(obj);
            }

            IAppConfig other = obj as IAppConfig;

            if (!OutputFolder.Equals(other.OutputFolder))
            {
                return false;
            }

            if (!ReportFolderNetFull.Equals(other.ReportFolderNetFull))
            {
                return false;
            }

            if (!ReportFolderNetCF.Equals(other.ReportFolderNetCF))
            {
                return false;
            }

            if (!AutoSnapshot.Equals(other.AutoSnapshot))
            {
                return false;
            }

            if (!TinyMethodAction.Equals(other.TinyMethodAction))
            {
                return false;
            }

            if (!RuntimeControlEnabled.Equals(other.RuntimeControlEnabled))
            {
                return false;
            }

            if (!RuntimeControlPort.Equals(other.RuntimeControlPort))
            {
                return false;
            }

            if (!RuntimeModuleLogLevel.Equals(other.RuntimeModuleLogLevel))
            {
                return false;
            }

            // Lists match when they hold the same entries in any order. For example, [a, b] equals
            // [b, a], but [a, a] does not equal [a, b].
            if (!ExcludeFiles.Equals(other.ExcludeFiles))
            {
                return false;
            }

            if (!SignActions.Equals(other.SignActions))
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            // Built from a value that Equals compares, so equal configs hash alike.
            return RuntimeControlPort;
        }
    }
}
