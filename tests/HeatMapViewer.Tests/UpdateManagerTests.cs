/*
 * Runs UpdateManager.CheckForUpdates against a one-shot local HttpListener and against a port with
 * nothing listening, pointing UpdateUrl at each through the test run's config file and recording
 * the status and error events.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using HeatMapViewer.Services;
using Xunit;

namespace HeatMapViewer.Tests
{
    public class UpdateManagerTests
    {
        private static int FreePort()
        {
            // Port 0 lets the system pick a free loopback port, which is read and released for the
            // test to reuse.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>Writes UpdateUrl into the config that a test run reads (testhost.dll.config).</summary>
        private static void PointUpdateUrlAt(string url)
        {
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings.Remove("UpdateUrl");
            config.AppSettings.Settings.Add("UpdateUrl", url);
            config.Save(ConfigurationSaveMode.Modified);
            // Without the refresh, AppSettings would keep returning the values it had already
            // read.
            ConfigurationManager.RefreshSection("appSettings");
        }

        [Fact]
        public async Task SilentCheckAgainstTheRunningVersionReportsItsStatusesWithoutError()
        {
            // HttpListener prefixes must end with a slash.
            string prefix = $"http://localhost:{FreePort()}/";
            using var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            // Serving the running assembly's own version leaves no update available, so no offer
            // box appears, and a silent check skips the up-to-date box; both would need WPF.
            string version = typeof(UpdateManager).Assembly.GetName().Version!.ToString();
            // Answers exactly one request with the update document, then closes the response.
            var serve = Task.Run(async () =>
            {
                var context = await listener.GetContextAsync();
                byte[] body = Encoding.UTF8.GetBytes(
                    $"{{\"NewVersion\":\"{version}\",\"DownloadUrl\":\"{prefix}setup.zip\",\"ReleaseNotes\":\"Notes\",\"ReleaseDate\":\"2026-12-01T00:00:00\"}}");
                await context.Response.OutputStream.WriteAsync(body);
                context.Response.Close();
            });
            PointUpdateUrlAt(prefix + "latest.json");
            var manager = new UpdateManager();
            var statuses = new List<string>();
            var errors = new List<Exception>();
            manager.UpdateStatusChanged += (s, status) => statuses.Add(status);
            manager.UpdateError += (s, ex) => errors.Add(ex);

            await manager.CheckForUpdates(true);
            // Awaiting the server after the check surfaces any failure it hit.
            await serve;

            Assert.Equal(new[] { "Checking for updates...", "You have the latest version" }, statuses);
            Assert.Empty(errors);
        }

        [Fact]
        public async Task WithoutAServerASilentCheckRaisesUpdateError_AndAUserCheckThrows()
        {
            // Nothing listens on this port, so the request cannot connect.
            PointUpdateUrlAt($"http://localhost:{FreePort()}/latest.json");
            var manager = new UpdateManager();
            var errors = new List<Exception>();
            manager.UpdateError += (s, ex) => errors.Add(ex);

            await manager.CheckForUpdates(true);
            // A silent check reports the failure only through UpdateError.
            Assert.IsType<HttpRequestException>(Assert.Single(errors));

            // A check the user started rethrows the same kind of failure.
            await Assert.ThrowsAsync<HttpRequestException>(() => manager.CheckForUpdates(false));
        }
    }
}
