/*
 * Derives the name forms of the profiler's configuration and report files. Each ExtensionInfo
 * builds dotted, wildcard and dialog-filter strings from one extension and its description. The
 * static fields hold the config and report instances, plus names built from them.
 */
namespace DALRORO.Profiler.Config
{
    /// <summary>
    /// Naming conventions for profiler config files.
    /// </summary>
    public class Naming
    {
        public class ExtensionInfo
        {
            public ExtensionInfo(string extension, string description)
            {
                this.Extension = extension;
                this.DotExtension = "." + extension;
                this.PatternExtension = "*."+ extension;
                this.Description = description;
                // For the config instance this gives "<description>|*.eqconfig|All Files|*.*": the
                // described pattern pair first, then a catch-all pair.
                this.DisplayFilter = string.Format("{0}|{1}|All Files|*.*", description, PatternExtension);
            }
            public string Extension { get; private set; }
            public string DotExtension { get; private set; }
            public string PatternExtension { get; private set; }
            public string Description { get; private set; }
            public string DisplayFilter { get; private set; }
        }

        public static ExtensionInfo ConfigInfo = new ExtensionInfo(
            "eqconfig",
            "DALRORO Profiler Configuration"
        );

        public static ExtensionInfo ReportInfo = new ExtensionInfo(
            "eqlog",
            "DALRORO Profiler Report"
        );

        public static string OldReportExtension = ".log.xml";

        /// <summary>
        /// Gives "app.eqconfig". This works only because ConfigInfo is declared above, and static
        /// field initializers run in textual order.
        /// </summary>
        public static string AppConfigName =
            "app" + ConfigInfo.DotExtension;

        public Naming() { }

    }

}
