/*
 * Each test gets its own HttpListener on a free loopback port, serving the update-server folder's
 * files from an in-memory map keyed by path. Config.UpdateServerUrl points at that listener's
 * update.json. The tests then drive the static Updater and record its StateChanged and
 * PercentageProgress. A test can swap map entries first, since every request is looked up afresh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using BelleLix.DataTypes.Enums;
using BelleLix.Models;
using Xunit;

namespace BelleLix.Tests
{
    /// <summary>
    /// Runs the Updater against stubs/update-server's files, served on 127.0.0.1 by the test itself.
    /// </summary>
    public sealed class UpdaterTests : IDisposable
    {
        private readonly HttpListener _listener = new();
        private readonly Dictionary<string, byte[]> _files = [];
        private readonly string _address;

        public UpdaterTests()
        {
            foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "update-server")))
            {
                _files["/" + Path.GetFileName(file)] = File.ReadAllBytes(file);
            }

            // Port 0 lets the system pick a free port; it is released again so HttpListener can
            // take it.
            TcpListener free = new(IPAddress.Loopback, 0);
            free.Start();
            _address = $"http://127.0.0.1:{((IPEndPoint)free.LocalEndpoint).Port}/";
            free.Stop();
            _listener.Prefixes.Add(_address);
            _listener.Start();
            // Serves requests in the background until Dispose closes the listener.
            _ = ServeAsync();
            TestSettings.Write(new { UpdateServerUrl = _address + "update.json" });
        }

        private async Task ServeAsync()
        {
            while (true)
            {
                var context = await _listener.GetContextAsync();
                using var response = context.Response;
                // Unknown paths get a 404, which DownloadAsync turns into DownloadError.
                if (_files.TryGetValue(context.Request.Url!.AbsolutePath, out var body))
                {
                    response.ContentType = context.Request.Url.AbsolutePath.EndsWith(".json") ? "application/json" : "application/octet-stream";
                    response.ContentLength64 = body.Length;
                    await response.OutputStream.WriteAsync(body);
                }
                else
                {
                    response.StatusCode = 404;
                }
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }

        /// <summary>
        /// StateChanged is static, so the handler is removed even if the download throws, keeping
        /// it out of later tests.
        /// </summary>
        private static async Task<List<UpdaterState>> DownloadRecordingStatesAsync()
        {
            List<UpdaterState> states = [];
            EventHandler<UpdaterState> onState = (_, state) => states.Add(state);
            Updater.StateChanged += onState;
            try
            {
                await Updater.DownloadAsync();
            }
            finally
            {
                Updater.StateChanged -= onState;
            }
            return states;
        }

        [Fact]
        public async Task NewerVersionIsDownloaded_WithProgressTo100()
        {
            Assert.True(await Updater.CheckForUpdateAsync());
            Assert.Equal(new Version(1, 1, 0), Updater.UpdateInfo!.Version);

            TaskCompletionSource reached100 = new();
            // The server sends the length, so the last chunk makes done equal length: 100 bytes of
            // 100 give exactly 100.
            EventHandler<int> onProgress = (_, percent) => { if (percent == 100) reached100.TrySetResult(); };
            Updater.PercentageProgress.ProgressChanged += onProgress;
            try
            {
                Assert.Equal([UpdaterState.Downloaded], await DownloadRecordingStatesAsync());
                // Progress<int> posts its reports instead of raising them inline, so 100 may
                // arrive after DownloadAsync returns; the wait bounds that.
                await reached100.Task.WaitAsync(TimeSpan.FromSeconds(10));
            }
            finally
            {
                Updater.PercentageProgress.ProgressChanged -= onProgress;
            }

            Assert.Equal(_files["/BelleLixSetup.cmd"], File.ReadAllBytes(Updater.InstallerPath!));
        }

        [Fact]
        public async Task MissingInstaller_RaisesDownloadError()
        {
            // Version 9.0 beats the program's, so the check succeeds, but missing.exe resolves to
            // a path the server has no file for.
            _files["/update.json"] = Encoding.UTF8.GetBytes("""{"version": "9.0", "installer": "missing.exe"}""");
            Assert.True(await Updater.CheckForUpdateAsync());

            Assert.Equal([UpdaterState.DownloadError], await DownloadRecordingStatesAsync());
        }

        [Fact]
        public async Task OwnVersion_BadDocument_OrNoServer_OfferNoUpdate()
        {
            var own = typeof(Updater).Assembly.GetName().Version;
            // An equal version is not newer, so no update is offered.
            _files["/update.json"] = Encoding.UTF8.GetBytes($$"""{"version": "{{own}}", "installer": "BelleLixSetup.cmd"}""");
            Assert.False(await Updater.CheckForUpdateAsync());

            _files["/update.json"] = Encoding.UTF8.GetBytes("""{"version": "not a version"}""");
            Assert.False(await Updater.CheckForUpdateAsync());

            // With nothing listening the request fails, which also counts as no update.
            _listener.Close();
            Assert.False(await Updater.CheckForUpdateAsync());
        }
    }
}
