/*
 * Checks Config against a settings file the test writes itself: defaults when no file exists, and
 * values written through Config read back.
 */
using BelleLix.DataTypes;
using BelleLix.Models;
using Xunit;

namespace BelleLix.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void NoFile_GivesDefaults_AndSavedGeometryIsReadBack()
        {
            // With no file, Load returns a fresh Settings holding its defaults.
            TestSettings.Write(null);
            Assert.Equal(new WindowGeometry(), Config.Geometry);
            Assert.Equal(30, Config.ClipboardTimeout);
            Assert.Equal("", Config.SentryDsn);
            Assert.False(Config.IsUrlBarEnabled);
            Assert.StartsWith("http://localhost", Config.ServerUrl);

            Config.SaveGeometry(10, 20, 800, 600);

            Assert.Equal(new WindowGeometry(10, 20, 800, 600), Config.Geometry);
        }

        [Fact]
        public void ValuesSetBySettingsDialog_AreReadBack_AndKeepTheOthers()
        {
            // Setting one value loads and rewrites the whole file, so IsUrlBarEnabled, written
            // only here, must survive.
            TestSettings.Write(new { IsUrlBarEnabled = true });

            Config.ServerUrl = "https://psd.example/";
            Config.ClipboardTimeout = 5;

            Assert.Equal("https://psd.example/", Config.ServerUrl);
            Assert.Equal(5, Config.ClipboardTimeout);
            Assert.True(Config.IsUrlBarEnabled);
        }
    }
}
