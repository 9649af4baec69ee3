/*
 * Code-behind for a user control whose XAML holds only an empty Grid; it just loads that layout.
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
