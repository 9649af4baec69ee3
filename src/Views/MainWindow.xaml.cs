/*
 * Hosts the heat-map control below a menu and copies every new DataContext down to that control.
 * It maps the Delete key to the view model's DeleteRegionCommand and opens the About dialog
 * modally. The busy overlay in the XAML binds to the same DataContext, so the view model's IsBusy
 * flag covers the whole window.
 */
using System.Windows;
using System.Windows.Input;
using HeatMapViewer.ViewModels;
using HeatMapViewer.Views.Controls;
using Microsoft.Win32;

namespace HeatMapViewer.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            
            // Handle window resize
            this.SizeChanged += MainWindow_SizeChanged;
            
            // Handle data context changes to ensure the heat map view gets the updated view model
            this.DataContextChanged += (s, e) => 
            {
                if (HeatMapView != null)
                {
                    // Assigning a local value replaces inheritance for the control, so from then
                    // on it sees a new view model only through this handler.
                    HeatMapView.DataContext = e.NewValue; // Ensure HeatMapView is updated
                }
            };

            DataContext = new MainViewModel();
        }

        private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // No special handling needed for now
        }

        private void HeatMapView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void HeatMapView_SelectionCompleted(object sender, SelectionCompletedEventArgs e)
        {
            // Statistics are calculated in the HeatMapView
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Base handling runs first. Delete is marked handled only when the command can run;
            // otherwise the key event continues unhandled.
            base.OnKeyDown(e);
            
            // Handle keyboard shortcuts
            if (e.Key == Key.Delete)
            {
                var viewModel = DataContext as MainViewModel;
                if (viewModel != null && viewModel.DeleteRegionCommand.CanExecute(null))
                {
                    viewModel.DeleteRegionCommand.Execute(null);
                    e.Handled = true;
                }
            }
        }

        private void AboutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var aboutWindow = new AboutWindow();
            // Setting Owner lets the dialog's CenterOwner placement work and keeps the dialog
            // above this window.
            aboutWindow.Owner = this;
            aboutWindow.ShowDialog();
        }

        private void ExitMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Shutdown ends the application even if other windows are still open.
            Application.Current.Shutdown();
        }

        private void RegionColorComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The binding has already written the new colour to the region.
            HeatMapView.RefreshRegions();
        }

        private void PreferencesMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show(
                "Preferences dialog not yet implemented.",
                "Heat Map Viewer",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }
    }
}
