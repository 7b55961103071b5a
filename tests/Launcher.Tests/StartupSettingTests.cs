/*
 * Runs StartupSetting.FromFile on the shipped OEM startup file and on a temporary non-XML file,
 * which must give null.
 */
using System.IO;
using Xunit;

namespace RalvoNia.Launcher.Tests
{
    public class StartupSettingTests
    {
        [Fact]
        public void ShippedStartupFileGivesTheTorritixEntry()
        {
            StartupSetting setting = StartupSetting.FromFile(Path.Combine(Source.Src, "OEM", "IDTNGUI.startup"));

            Assert.Equal("RalvoNia.Torritix.TorritixEntry", setting.GUIEntry);
        }

        [Fact]
        public void FileThatDoesNotParseGivesNull()
        {
            string path = Path.GetTempFileName();
            // Key=value text is not XML, so deserializing it throws, and FromFile turns that into
            // null.
            File.WriteAllText(path, "GUIEntry=RalvoNia.HP.HPEntry");
            try
            {
                Assert.Null(StartupSetting.FromFile(path));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
