/*
 * Code-behind for the file list panel; it just loads the layout, which binds to the view model.
 */
using System.Windows.Controls;

namespace HeatMapViewer.Views.Controls
{
    /// <summary>
    /// File list panel located on the left side of the window.
    /// </summary>
    public partial class FileListPanelControl : UserControl
    {
        public FileListPanelControl()
        {
            InitializeComponent();
        }
    }
}
