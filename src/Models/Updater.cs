using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using BelleLix.DataTypes.Enums;

namespace BelleLix.Models
{
    /// <summary>
    /// Asks the update server (Config.UpdateServerUrl) for a newer version, downloads its installer
    /// and starts it.
    /// </summary>
    public static class Updater
    {
        private static CancellationTokenSource? _downloadCancellation;

        /// <summary>
        /// The newer version found by <see cref="CheckForUpdateAsync"/>, its installer's address made
        /// absolute.
        /// </summary>
        public static UpdateInfo? UpdateInfo { get; private set; }

        /// <summary>
        /// The downloaded installer; set once <see cref="DownloadAsync"/> starts writing it.
        /// </summary>
        public static string? InstallerPath { get; private set; }

        /// <summary>
        /// The download's percentage, 0 to 100, reported on the context that first used the Updater.
        /// </summary>
        public static Progress<int> PercentageProgress { get; } = new();

        /// <summary>
        /// Raised on the thread that called <see cref="DownloadAsync"/>; a cancelled download raises
        /// nothing.
        /// </summary>
        public static event EventHandler<UpdaterState>? StateChanged;

        /// <summary>
        /// True, with <see cref="UpdateInfo"/> set, when the server offers a version newer than this
        /// program's; an unreachable server or a bad document means no update.
        /// </summary>
        public static async Task<bool> CheckForUpdateAsync()
        {
            try
            {
                using HttpClient client = new();
                Uri address = new(Config.UpdateServerUrl);
                var info = await client.GetFromJsonAsync<UpdateInfo>(address);
                if (info is not null && info.Version > typeof(Updater).Assembly.GetName().Version)
                {
                    UpdateInfo = info with { Installer = new Uri(address, info.Installer) };
                    return true;
                }
            }
            catch (Exception e) when (e is HttpRequestException or JsonException or TaskCanceledException)
            {
            }
            return false;
        }

        public static async Task DownloadAsync()
        {
            _downloadCancellation = new CancellationTokenSource();
            var token = _downloadCancellation.Token;
            try
            {
                using HttpClient client = new();
                using var response = await client.GetAsync(UpdateInfo!.Installer,
                    HttpCompletionOption.ResponseHeadersRead, token);
                response.EnsureSuccessStatusCode();
                long? length = response.Content.Headers.ContentLength;

                InstallerPath = Path.Combine(Path.GetTempPath(), Path.GetFileName(UpdateInfo.Installer.LocalPath));
                await using (var source = await response.Content.ReadAsStreamAsync(token))
                await using (var target = File.Create(InstallerPath))
                {
                    var buffer = new byte[81920];
                    long done = 0;
                    int read;
                    while ((read = await source.ReadAsync(buffer, token)) > 0)
                    {
                        await target.WriteAsync(buffer.AsMemory(0, read), token);
                        done += read;
                        if (length > 0)
                        {
                            ((IProgress<int>)PercentageProgress).Report((int)(done * 100 / length));
                        }
                    }
                }
                StateChanged?.Invoke(null, UpdaterState.Downloaded);
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
            }
            catch (Exception e) when (e is HttpRequestException or IOException)
            {
                StateChanged?.Invoke(null, UpdaterState.DownloadError);
            }
        }

        /// <summary>
        /// Stops a running download; does nothing when none runs.
        /// </summary>
        public static void CancelDownload()
        {
            _downloadCancellation?.Cancel();
        }

        /// <summary>
        /// Starts the downloaded installer and ends the client, so that the installer can replace
        /// its files.
        /// </summary>
        public static void InstallUpdate()
        {
            Process.Start(new ProcessStartInfo(InstallerPath!) { UseShellExecute = true });
            System.Windows.Application.Current.Shutdown();
        }
    }
}
