using System;
using System.IO;
using System.Text.Json;
using BelleLix.DataTypes;

namespace BelleLix.Models
{
    /// <summary>
    /// The client's settings, kept in settings.json in the client's own folder. No copy is kept in
    /// memory: every read loads the file, and every change loads, sets and writes it.
    /// </summary>
    public static class Config
    {
        /// <summary>
        /// The client's own folder in the user's local application data; WebView2 keeps its user
        /// data here too.
        /// </summary>
        public static string UserDataApplicationDirectory => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            typeof(Config).Assembly.GetName().Name!);

        private static string SettingsFile => Path.Combine(UserDataApplicationDirectory, "settings.json");

        public static string ServerUrl
        {
            get => Load().ServerUrl;
            set => Change(settings => settings.ServerUrl = value);
        }

        /// <summary>
        /// Seconds after the last secure copy until the clipboard is cleared.
        /// </summary>
        public static int ClipboardTimeout
        {
            get => Load().ClipboardTimeout;
            set => Change(settings => settings.ClipboardTimeout = value);
        }

        /// <summary>
        /// The address of the update server's JSON document (see Updater).
        /// </summary>
        public static string UpdateServerUrl => Load().UpdateServerUrl;

        /// <summary>
        /// Empty turns crash reporting off.
        /// </summary>
        public static string SentryDsn => Load().SentryDsn;

        public static bool IsUrlBarEnabled => Load().IsUrlBarEnabled;

        public static WindowGeometry Geometry => Load().Geometry;

        public static void SaveGeometry(double top, double left, double width, double height)
        {
            Change(settings => settings.Geometry = new WindowGeometry(top, left, width, height));
        }

        private static Settings Load()
        {
            return File.Exists(SettingsFile)
                ? JsonSerializer.Deserialize<Settings>(File.ReadAllText(SettingsFile))!
                : new Settings();
        }

        private static void Change(Action<Settings> change)
        {
            var settings = Load();
            change(settings);
            Directory.CreateDirectory(UserDataApplicationDirectory);
            File.WriteAllText(SettingsFile,
                JsonSerializer.Serialize(settings, new JsonSerializerOptions { WriteIndented = true }));
        }

        /// <summary>
        /// The settings file's keys and their defaults.
        /// </summary>
        private class Settings
        {
            public string ServerUrl { get; set; } = "http://localhost:8080/";
            public string UpdateServerUrl { get; set; } = "http://127.0.0.1:8000/update.json";
            public string SentryDsn { get; set; } = "";
            public int ClipboardTimeout { get; set; } = 30;
            public bool IsUrlBarEnabled { get; set; }
            public WindowGeometry Geometry { get; set; } = new();
        }
    }
}
