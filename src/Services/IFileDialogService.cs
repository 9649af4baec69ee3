/*
 * Declares an awaitable save-file prompt whose result is a path string or null.
 */
using System.Threading.Tasks;

namespace HeatMapViewer.Services
{
    public interface IFileDialogService
    {
      Task<string?> ShowSaveFileDialogAsync(string title, string defaultFileName, string filter, string defaultExtension);
    }
}
