/*
 * Checks the runtime-004 AppConfig and its setting lists: Sanitize fills defaults, Copy and Equals
 * agree, XmlSerializer round-trips the config, and list equality ignores order.
 */
using System.IO;
using System.Xml.Serialization;
using DALRORO.Profiler;
using DALRORO.Profiler.Config;
using Xunit;

namespace DALRORO.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void AppConfigSanitizesCopiesComparesAndRoundTrips()
        {
            AppConfig config = new AppConfig
            {
                OutputFolder = "out", ReportFolderNetFull = "", AutoSnapshot = AutoSnapshotFlag.Main,
                ExcludeFiles = new ExcludeFileList { "b.dll", "a.dll" },
                SignActions = new SigningSettingList { new SigningSetting { Action = SigningAction.Sign, PublicKey = new byte[] { 1, 2 }, KeyContainer = "key" } },
            };
            // Sanitize keeps a set OutputFolder but replaces the empty ReportFolderNetFull and the
            // unset ReportFolderNetCF with the RuntimeConfig defaults.
            AppConfig.Sanitize(config);
            Assert.Equal("out", config.OutputFolder);
            Assert.Equal(RuntimeConfig.Instance.ReportFolderNetFull, config.ReportFolderNetFull);
            Assert.Equal(RuntimeConfig.Instance.ReportFolderNetCF, config.ReportFolderNetCF);
            // 39471 is also the default port of Calls.Http.
            Assert.Equal(39471, config.RuntimeControlPort);

            AppConfig copy = new AppConfig();
            AppConfig.Copy(config, copy);
            Assert.True(config.Equals(copy));
            copy.ExcludeFiles.Add("c.dll");
            // If Copy shared the ExcludeFiles list, adding c.dll would change config too and
            // Equals would stay true.
            Assert.False(config.Equals(copy));

            XmlSerializer serializer = new XmlSerializer(typeof(AppConfig));
            StringWriter xml = new StringWriter();
            serializer.Serialize(xml, config);
            AppConfig read = (AppConfig)serializer.Deserialize(new StringReader(xml.ToString()));
            Assert.True(config.Equals(read));
            // Each exclude entry is serialized as its own ExcludeFile element.
            Assert.Contains("<ExcludeFile>a.dll</ExcludeFile>", xml.ToString());
        }

        [Fact]
        public void SettingListsCloneAndCompareIgnoringOrder()
        {
            ExcludeFileList files = new ExcludeFileList { "b.dll", "a.dll" };
            // {b, a} equals {a, b}; a different member or a missing one breaks equality.
            Assert.True(files.Equals(new ExcludeFileList { "a.dll", "b.dll" }));
            Assert.False(files.Equals(new ExcludeFileList { "a.dll", "c.dll" }));
            Assert.False(files.Equals(new ExcludeFileList { "a.dll" }));
            ExcludeFileList filesClone = files.Clone();
            filesClone.Add("c.dll");
            // Adding to the clone leaves the original at its two entries, so Clone builds a new
            // list.
            Assert.Equal(2, files.Count);

            SigningSetting strip = new SigningSetting { Action = SigningAction.Strip, PublicKey = new byte[] { 1 }, KeyContainer = "x" };
            SigningSetting sign = new SigningSetting { Action = SigningAction.Sign, PublicKey = new byte[] { 2 }, KeyContainer = "key" };
            SigningSettingList settings = new SigningSettingList { sign, strip };
            SigningSettingList clone = settings.Clone();
            Assert.True(new SigningSettingList { strip, sign }.Equals(clone));
            // The clone's first entry is the copy of sign; writing 9 into its key leaves sign's
            // key at 2, so key bytes are copied, and Equals then compares them by value.
            clone[0].PublicKey[0] = 9;
            Assert.Equal(2, sign.PublicKey[0]);
            Assert.False(settings.Equals(clone));
            // The key container counts only for Sign actions.
            SigningSetting otherStrip = new SigningSetting { Action = SigningAction.Strip, PublicKey = new byte[] { 1 }, KeyContainer = "y" };
            SigningSetting otherSign = new SigningSetting { Action = SigningAction.Sign, PublicKey = new byte[] { 2 }, KeyContainer = "other" };
            // otherStrip differs from strip only in KeyContainer and still matches; otherSign
            // differs from sign the same way and does not.
            Assert.True(settings.Equals(new SigningSettingList { sign, otherStrip }));
            Assert.False(settings.Equals(new SigningSettingList { otherSign, strip }));
        }
    }
}
