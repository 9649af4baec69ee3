/*
 * Decides at startup whether this is the first launch by reading a FirstRun flag from the
 * executable's appSettings. It also creates an UpdateManager whose UpdateError event goes to
 * LogUpdateError. Except on the first launch, it schedules a silent update check five seconds
 * later through a Task.Delay continuation, so the check never holds up the window. IsFirstRun
 * writes the flag when it is missing, so only one launch reports true.
 */
using System;
using System.Configuration;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using HeatMapViewer.Services;

namespace HeatMapViewer
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Created in OnStartup before any check is scheduled; CheckForUpdatesAsync returns early
        /// while it is still null.
        /// </summary>
        private UpdateManager _updateManager;
        private bool _isFirstRun;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            
            // Check if this is the first run
            _isFirstRun = IsFirstRun();
            
            // Initialize the update manager
            _updateManager = new UpdateManager();
            _updateManager.UpdateError += (sender, ex) => LogUpdateError(ex);
            
            // Skip update check on first run to prevent installer conflicts
            if (!_isFirstRun)
            {
                // Check for updates silently in the background after a delay
                // This allows the app to start up and be responsive first
                Task.Delay(5000).ContinueWith(async _ => await CheckForUpdatesAsync(true));
            }
        }
        
        /// <summary>
        /// Runs inside the delayed continuation, which nothing awaits, so the try/catch here is the
        /// only place a failed check is observed.
        /// </summary>
        private async Task CheckForUpdatesAsync(bool silent)
        {
            if (_updateManager == null)
                return;
                
            try
            {
                await _updateManager.CheckForUpdates(silent);
            }
            catch (Exception ex)
            {
                LogUpdateError(ex);
                // We don't show the error even in non-silent mode because the user may not 
                // have initiated this check. They'll see errors when they explicitly check.
            }
        }

        private void LogUpdateError(Exception ex)
        {
            Console.WriteLine($"[App] Update check failed: {ex.Message}");
        }

        private bool IsFirstRun()
        {
            // Check if this is the first run by looking for a flag in settings
            try
            {
                var appSettings = new System.Configuration.AppSettingsReader();
                bool firstRun = false;
                
                try
                {
                    // GetValue throws when the key is absent or its text cannot be converted to
                    // bool; both cases land in the catch and count as a first run.
                    firstRun = (bool)appSettings.GetValue("FirstRun", typeof(bool));
                }
                catch 
                {
                    // Setting doesn't exist, assume first run
                    firstRun = true;
                    
                    // Update app.config to remember this is no longer the first run
                    Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                    config.AppSettings.Settings.Add("FirstRun", "false");
                    // Modified mode writes only the changed entries to the executable's config
                    // file; if this write throws, the outer catch returns false and the update
                    // check is scheduled anyway.
                    config.Save(ConfigurationSaveMode.Modified);
                    // Drops the cached appSettings section so later reads in this process see the
                    // new value instead of the one loaded at startup.
                    ConfigurationManager.RefreshSection("appSettings");
                }
                
                return firstRun;
            }
            catch (Exception)
            {
                // If any error occurs, assume not first run to be safe
                return false;
            }
        }
    }
}
