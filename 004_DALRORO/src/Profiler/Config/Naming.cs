/* Naming.cs
 *
 * Provides file extension naming conventions.
 */

using System;

namespace DALRORO.Profiler.Config
{
    public class Naming
    {
        // The file extension used by the profiler to contain configurations.
        public static ExtensionInfo ConfigInfo = new ExtensionInfo("eqconfig", "DALRORO Profiler Configuration");

        // The file extension used by the profiler to contain profiling results.
        public static ExtensionInfo ReportInfo = new ExtensionInfo("eqlog", "DALRORO Profiler Report");
        /// <summary>
        /// Kept with its leading dot, unlike Extension in ExtensionInfo.
        /// </summary>
        public static string OldReportExtension = ".log.xml";

        // Name of the application configuration file.
        public static string AppConfigName = "app" + ConfigInfo.DotExtension;

        public class ExtensionInfo
        {
            public ExtensionInfo(string extension, string description)
            {
                Extension = extension;
                DotExtension = "." + extension;
                PatternExtension = "*." + extension;
                Description = description;
                // The DisplayFilter has the form "Description|*.ext|All Files|*.*", as a file
                // dialog expects.
                DisplayFilter = String.Format("{0}|{1}|All Files|*.*", description, PatternExtension);
            }

            public string Extension { get; private set; }
            public string DotExtension { get; private set; }
            public string PatternExtension { get; private set; }
            public string Description { get; private set; }
            public string DisplayFilter { get; private set; }
        }
    } // class Naming
} // namespace DALRORO.Profiler.Config
