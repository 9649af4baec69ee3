/*
 * Shows a WPF save dialog and returns the chosen path, or null when the user cancels. A
 * thread-pool task hands the dialog to the application's dispatcher through the blocking Invoke,
 * so the dialog runs on the UI thread and result is assigned before the task returns it.
 */
using Microsoft.Win32;
using System.Threading.Tasks;

namespace HeatMapViewer.Services
{
    public class FileDialogService : IFileDialogService
    {
        public Task<string?> ShowSaveFileDialogAsync(string title, string defaultFileName,
            string filter, string defaultExtension)
        {
            return Task.Run(() =>
            {
                string? result = null;

                // Need to run on UI thread
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    var saveFileDialog = new SaveFileDialog
                    {
                        Title = title,
                        FileName = defaultFileName,
                        Filter = filter,
                        DefaultExt = defaultExtension,
                        AddExtension = true
                    };

                    if (saveFileDialog.ShowDialog() == true)
                    {
                        result = saveFileDialog.FileName;
                    }
                });

                return result;
            });
        }
    }
}
