/*
 * Reads the update document named by the appSettings key UpdateUrl into UpdateInfo and compares
 * its NewVersion with the running assembly's version. A newer version is offered in a message box
 * that opens DownloadUrl on Yes. A silent check keeps quiet when up to date and, on failure, only
 * raises UpdateError; a check the user started says "up to date" in a box and rethrows failures.
 * The message boxes live in their own methods so the check itself runs without WPF.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;

namespace HeatMapViewer.Services
{
    public class UpdateManager
    {
        private static readonly HttpClient _httpClient = new HttpClient();

        public event EventHandler<Exception>? UpdateError;
        public event EventHandler<string>? UpdateStatusChanged;

        public async Task CheckForUpdates(bool silent)
        {
            UpdateInfo info;
            try
            {
                UpdateStatusChanged?.Invoke(this, "Checking for updates...");
                string json = await _httpClient.GetStringAsync(ConfigurationManager.AppSettings["UpdateUrl"]);
                info = JsonSerializer.Deserialize<UpdateInfo>(json) ?? throw new InvalidDataException("The update document is empty");
                info.CurrentVersion = Assembly.GetExecutingAssembly().GetName().Version;
            }
            catch (Exception ex)
            {
                UpdateStatusChanged?.Invoke(this, "Update check failed");
                UpdateError?.Invoke(this, ex);
                if (silent)
                    return;
                throw;
            }

            if (info.UpdateAvailable)
            {
                UpdateStatusChanged?.Invoke(this, $"Version {info.NewVersion} is available");
                OfferUpdate(info);
            }
            else
            {
                UpdateStatusChanged?.Invoke(this, "You have the latest version");
                if (!silent)
                    ShowUpToDate(info);
            }
        }

        private static void OfferUpdate(UpdateInfo info)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                var answer = MessageBox.Show(
                    $"Version {info.NewVersion} is available (you have {info.CurrentVersion}).\n\n{info.ReleaseNotes}\n\nOpen the download page?",
                    "Update Available",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Information);
                if (answer == MessageBoxResult.Yes && !string.IsNullOrEmpty(info.DownloadUrl))
                    Process.Start(new ProcessStartInfo(info.DownloadUrl) { UseShellExecute = true });
            });
        }

        private static void ShowUpToDate(UpdateInfo info)
        {
            MessageBox.Show($"You have the latest version ({info.CurrentVersion}).",
                "No Update Available", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
