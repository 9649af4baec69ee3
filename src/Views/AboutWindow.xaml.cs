/*
 * Shows the assembly version and runs a user-started, non-silent update check through its own
 * UpdateManager. While a check runs, the button is disabled and _isCheckingForUpdates rejects
 * further clicks. Status text from the manager's UpdateStatusChanged event replaces the button
 * caption. The finally block restores the original caption whatever the outcome.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using HeatMapViewer.Services;

namespace HeatMapViewer.Views
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {
        private readonly UpdateManager _updateManager;
        private bool _isCheckingForUpdates = false;

        public AboutWindow()
        {
            InitializeComponent();
            
            // Initialize the update manager
            _updateManager = new UpdateManager();
            _updateManager.UpdateStatusChanged += UpdateManager_UpdateStatusChanged;
            
            // Display the version correctly
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            VersionText.Text = $"Version: {version.Major}.{version.Minor}.{version.Build}";
        }
        
        private void UpdateManager_UpdateStatusChanged(object sender, string e)
        {
            UpdateButton.Content = e;
        }

        /// <summary>
        /// This is an async void handler that nothing awaits, so any exception from the check must
        /// be caught here.
        /// </summary>
        private async void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            // Check for updates
            if (_isCheckingForUpdates)
                return;
                
            try
            {
                // Disable button during check
                _isCheckingForUpdates = true;
                UpdateButton.IsEnabled = false;
                UpdateButton.Content = "Checking for updates...";
                
                // Perform the check
                await _updateManager.CheckForUpdates(false);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error checking for updates: {ex.Message}", 
                                "Update Error", 
                                MessageBoxButton.OK, 
                                MessageBoxImage.Error);
            }
            finally
            {
                _isCheckingForUpdates = false;
                UpdateButton.IsEnabled = true;
                // Overwrites the last status the manager reported, so those messages are visible
                // only while the check runs.
                UpdateButton.Content = "Check for Updates";
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
