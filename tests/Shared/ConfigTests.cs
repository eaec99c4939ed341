/*
 * Checks Sanitize, Copy and Equals of AppConfig, with Sanitize acting by Version: a version 0
 * config is upgraded, while a version 1 config is only normalized.
 */
using DALRORO.AssemblyInjector.Engine.Common;
using DALRORO.Profiler;
using DALRORO.Profiler.Config;
using DALRORO.SigningUtilities;
using Xunit;

namespace DALRORO.Tests
{
    /// <summary>
    /// The AppConfig of 001 and of 002, each with 002's setting lists.
    /// </summary>
    public class ConfigTests
    {
        [Fact]
        public void AppConfigSanitizesUpgradesCopiesAndCompares()
        {
            AppConfig old = new AppConfig { Version = 0, OutputFolder = "$(AppDir)-Profiled", ServerControlHost = "host", ExcludeFiles = new ExcludeFileList { "b.dll", "a.dll" }, SignActions = new SigningSettingList() };
            AppConfig.Sanitize(old);
            // For version 0 the -Profiled suffix is dropped from OutputFolder, and the report
            // folder and control port take RuntimeConfig defaults.
            Assert.Equal("$(AppDir)", old.OutputFolder);
            Assert.Equal(RuntimeConfig.Instance.ReportFolderNetFull, old.ReportFolderNetFull);
            Assert.Equal(RuntimeConfig.Instance.ServerControlPort, old.ServerControlPort);
            Assert.Equal("host", old.ServerControlHost);

            AppConfig version1 = new AppConfig { Version = 1, OutputFolder = "$(AppDir)-Profiled", ServerControlHost = "host" };
            AppConfig.Sanitize(version1);
            Assert.Equal("$(AppDir)-Profiled", version1.OutputFolder);
            // At version 1 OutputFolder stays but ServerControlHost is emptied, unlike version 0
            // where the host was kept.
            Assert.Equal("", version1.ServerControlHost);

            AppConfig copy = new AppConfig();
            AppConfig.Copy(old, copy);
            Assert.True(old.Equals(copy));
            copy.ExcludeFiles.Reverse();
            // Reversing the exclude list leaves the configs equal; changing AppType does not.
            Assert.True(old.Equals(copy));
            copy.AppType = AssemblyType.WP7;
            Assert.False(old.Equals(copy));
        }
    }
}
