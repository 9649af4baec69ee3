/*
 * Lets the user pick one or more CSV temperature files and loads them one after another into
 * TemperatureData objects. Before each file it raises ProgressChanged with a message and the
 * 1-based position, waits briefly, then constructs the data. The dialog opens in the folder chosen
 * by GetInitialDirectory, and the folder of the picked files is stored in application settings for
 * the next time.
 */
using HeatMapViewer.Models;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace HeatMapViewer.Services
{
    public class FileService
    {
        public event EventHandler<string>? StatusChanged;
        public event EventHandler<(string Message, int Current, int Total)>? ProgressChanged;

        public async Task<List<TemperatureData>> LoadFilesAsync()
        {
            var results = new List<TemperatureData>();

            var openFileDialog = new OpenFileDialog
            {
                Title = "Select Temperature Data Files",
                Filter = "CSV Files (*.csv)|*.csv|All Files (*.*)|*.*",
                Multiselect = true,
                InitialDirectory = GetInitialDirectory()
            };

            // Cancelling returns the empty list and leaves the saved directory unchanged.
            if (openFileDialog.ShowDialog() != true)
                return results;

            // Save the last opened directory
            if (openFileDialog.FileNames.Length > 0)
            {
                // Only the first selected file's folder is remembered, and it is persisted
                // immediately, before any file loads.
                Settings.Default.LastOpenedDirectory =
                    Path.GetDirectoryName(openFileDialog.FileNames[0]);
                Settings.Default.Save();
            }

            // Get the file count for progress calculation
            int fileCount = openFileDialog.FileNames.Length;
            int current = 0;

            foreach (var filePath in openFileDialog.FileNames)
            {
                // current is 1-based, so the second of three files reports "Loading file 2 of 3"
                // with Current 2 and Total 3.
                current++;
                var fileName = Path.GetFileName(filePath);

                // Update progress with file number information
                ProgressChanged?.Invoke(this, ($"Loading file {current} of {fileCount}\n{fileName}", current, fileCount));

                // Short delay to make loading visible for small files
                await Task.Delay(50);

                // A file whose construction throws is reported through StatusChanged and left out
                // of the result; loading continues with the next file, so the list can be shorter
                // than the selection.
                try
                {
                    var fileData = new TemperatureData(filePath);
                    results.Add(fileData);
                }
                catch (Exception ex)
                {
                    StatusChanged?.Invoke(this, $"Error loading {fileName}: {ex.Message}");
                }
            }

            return results;
        }


        /// <summary>
        /// Candidates are tried in order and the first existing folder wins; the application
        /// directory is the final answer without an existence check.
        /// </summary>
        public string GetInitialDirectory()
        {
            // First try the last opened directory from settings
            string lastDir = Settings.Default.LastOpenedDirectory;
            // A remembered directory that is unset or has since been deleted falls through to the
            // fixed candidates.
            if (!string.IsNullOrEmpty(lastDir) && Directory.Exists(lastDir))
                return lastDir;

            // Then check common data folder locations
            string[] possibleLocations = new[]
            {
                // Relative to app executable
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data"),

                // User's Documents folder
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "HeatMapViewer", "Data"),
    
                // Fallback to Documents or Desktop
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
            };

            foreach (var path in possibleLocations)
            {
                if (Directory.Exists(path))
                    return path;
            }

            // Default to application directory
            return AppDomain.CurrentDomain.BaseDirectory;
        }
    }
}
