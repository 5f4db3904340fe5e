using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.Json;
using BelleLix.Models;
using Xunit;

// The tests share the Config file and the static Updater.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelleLix.Tests
{
    /// <summary>
    /// Keeps the tests away from the user's own settings and lets them write the settings file.
    /// </summary>
    internal static class TestSettings
    {
        private static string SettingsFile => Path.Combine(Config.UserDataApplicationDirectory, "settings.json");

        /// <summary>
        /// On Linux .NET takes LocalApplicationData from XDG_DATA_HOME.
        /// </summary>
        [ModuleInitializer]
        internal static void UseTemporaryUserData()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("BelleLix.Tests").FullName);
        }

        /// <summary>
        /// Replaces the settings file; null removes it, so that every value is its default.
        /// </summary>
        public static void Write(object? settings)
        {
            Directory.CreateDirectory(Config.UserDataApplicationDirectory);
            File.Delete(SettingsFile);
            if (settings != null)
            {
                File.WriteAllText(SettingsFile, JsonSerializer.Serialize(settings));
            }
        }
    }
}
