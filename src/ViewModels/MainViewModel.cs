using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using HeatMapViewer.Models;
using HeatMapViewer.Services;
using HeatMapViewer.Helpers;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Linq;
using System.Windows.Media.Animation;


namespace HeatMapViewer.ViewModels
{
    /// <summary>View model of the main window.</summary>
    public class MainViewModel : ViewModelBase
    {
        private readonly HeatMapModel _model;
        private readonly FileService _fileService;
        private readonly StatisticsService _statisticsService;
        private readonly RegionService _regionService;
        private readonly CsvExportService _csvExportService;
        private readonly ImageExportService _imageExportService;
        private readonly IFileDialogService _fileDialogService;
        private TemperatureData _selectedData;
        private bool _isBusy;
        private string _busyMessage = "Please wait...";
        private int _selectionStartX;
        private int _selectionStartY;
        private int _selectionEndX;
        private int _selectionEndY;
        private bool _hasSelection;
        private float _selectionAvgTemp;
        private float _selectionMaxTemp;
        private SelectionRegion _selectedRegion;
        private int _regionWidth;
        private int _regionHeight;
        private int _regionsAdded;

        /// <summary>Event raised when a region's dimensions are changed programmatically and the UI needs to refresh.</summary>
        public event EventHandler RegionChanged;

        /// <summary>Event raised when an image export is requested with optional regions included.</summary>
        public event EventHandler<ImageExportRequestedEventArgs> ImageExportRequested;

        /// <summary>Whether a background operation is in progress.</summary>
        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        /// <summary>Status message shown while busy.</summary>
        public string BusyMessage
        {
            get => _busyMessage;
            set => SetProperty(ref _busyMessage, value);
        }

        // Region selection properties
        public int SelectionStartX
        {
            get => _selectionStartX;
            set => SetProperty(ref _selectionStartX, value);
        }

        public int SelectionStartY
        {
            get => _selectionStartY;
            set => SetProperty(ref _selectionStartY, value);
        }

        public int SelectionEndX
        {
            get => _selectionEndX;
            set => SetProperty(ref _selectionEndX, value);
        }

        public int SelectionEndY
        {
            get => _selectionEndY;
            set => SetProperty(ref _selectionEndY, value);
        }

        /// <summary>Whether a selection has been made.</summary>
        public bool HasSelection
        {
            get => _hasSelection;
            set => SetProperty(ref _hasSelection, value);
        }

        /// <summary>Average temperature in selected region.</summary>
        public float SelectionAvgTemp
        {
            get => _selectionAvgTemp;
            set => SetProperty(ref _selectionAvgTemp, value);
        }

        /// <summary>Maximum temperature in selected region.</summary>
        public float SelectionMaxTemp
        {
            get => _selectionMaxTemp;
            set => SetProperty(ref _selectionMaxTemp, value);
        }

        /// <summary>Statistics for the selected region.</summary>
        private ObservableCollection<TemperatureStatistic> _regionStatistics = new();
        public ObservableCollection<TemperatureStatistic> RegionStatistics
        {
            get => _regionStatistics;
            set => SetProperty(ref _regionStatistics, value);
        }

        // Collection to store multiple selection regions for comparison
        private ObservableCollection<SelectionRegion> _selectedRegions = new();
        public ObservableCollection<SelectionRegion> SelectedRegions
        {
            get => _selectedRegions;
            set => SetProperty(ref _selectedRegions, value);
        }

        /// <summary>Currently selected region to edit.</summary>
        public SelectionRegion SelectedRegion
        {
            get => _selectedRegion;
            set
            {
                if (SetProperty(ref _selectedRegion, value))
                {
                    // Update width and height when region changes
                    if (value != null)
                    {
                        _regionWidth = value.EndX - value.StartX + 1;
                        _regionHeight = value.EndY - value.StartY + 1;
                        OnPropertyChanged(nameof(RegionWidth));
                        OnPropertyChanged(nameof(RegionHeight));
                    }
                    else
                    {
                        _regionWidth = 0;
                        _regionHeight = 0;
                    }
                    OnPropertyChanged(nameof(RegionStatistics));
                }
            }
        }

        /// <summary>Available step sizes for moving regions.</summary>
        public ObservableCollection<int> AvailableStepSizes { get; } = new ObservableCollection<int> { 1, 2, 5, 10, 20, 50 };

        /// <summary>Available colors for regions.</summary>
        public ObservableCollection<string> AvailableColors { get; } = new ObservableCollection<string>
        {
            "#40FF0000", "#4000FF00", "#400000FF", "#40FFFF00", "#40FF00FF", "#4000FFFF"
        };

        /// <summary>Collection of loaded temperature data.</summary>
        public ObservableCollection<TemperatureData> TemperatureDataSets { get; }

        /// <summary>Collection of temperatures at the selected coordinate.</summary>
        public ObservableCollection<TemperaturePoint> SelectedCoordinateValues { get; }

        /// <summary>Currently selected temperature data set.</summary>
        public TemperatureData SelectedData
        {
            get => _selectedData;
            set
            {
                if (SetProperty(ref _selectedData, value))
                {
                    OnPropertyChanged(nameof(SelectedHeatMap));
                }
            }
        }

        /// <summary>Current heat map image.</summary>
        public WriteableBitmap SelectedHeatMap => SelectedData?.HeatMapImage;

        /// <summary>Currently selected X coordinate.</summary>
        private int _selectedX = -1;
        public int SelectedX
        {
            get => _selectedX;
            set
            {
                if (SetProperty(ref _selectedX, value))
                {
                    if (_selectedY >= 0)
                        UpdateSelectedCoordinateValues();
                }
            }
        }

        /// <summary>Currently selected Y coordinate.</summary>
        private int _selectedY = -1;
        public int SelectedY
        {
            get => _selectedY;
            set
            {
                if (SetProperty(ref _selectedY, value))
                {
                    if (_selectedX >= 0)
                        UpdateSelectedCoordinateValues();
                }
            }
        }

        /// <summary>Status text shown to the user.</summary>
        private string _statusText = "Click 'Load Data Files' to begin working with heat maps";
        public string StatusText
        {
            get => _statusText;
            set => SetProperty(ref _statusText, value);
        }

        private int _brightness = 30;

        public int Brightness
        {
            get => _brightness;
            set
            {
                if (_brightness != value)
                {
                    _brightness = value;
                    OnPropertyChanged();

                    // Update selected data brightness if any is selected
                    if (SelectedData != null)
                    {
                        SelectedData.Brightness = value;
                        OnPropertyChanged(nameof(SelectedHeatMap));
                    }
                }
            }
        }

        /// <summary>Zoom factor of the heat map image, bound to the view's zoom slider.</summary>
        private double _zoom = 4;
        public double Zoom
        {
            get => _zoom;
            set => SetProperty(ref _zoom, value);
        }

        // Commands
        public ICommand OpenFilesCommand { get; }
        public ICommand LoadDataCommand { get; }
        public ICommand ExportCsvCommand { get; }
        public ICommand ExportImageCommand { get; }
        public ICommand SelectCoordinateCommand { get; }
        public ICommand AddRegionCommand { get; }
        public ICommand DeleteRegionCommand { get; }
        public ICommand MoveRegionCommand { get; }
        public ICommand ApplyRegionSizeCommand { get; }
        public ICommand ExportRegionStatsCommand { get; }
        public ICommand ExportRegionRawDataCommand { get; }
        public ICommand ExportAllRegionsCommand { get; }
        public ICommand RefreshCommand { get; }
        public ICommand ZoomResetCommand { get; }
        public ICommand ClearSelectionCommand { get; }
        public ICommand RegionWidthUpCommand { get; }
        public ICommand RegionWidthDownCommand { get; }
        public ICommand RegionHeightUpCommand { get; }
        public ICommand RegionHeightDownCommand { get; }

        public MainViewModel()
        {
            // Initialize services
            _fileDialogService = new FileDialogService();
            _fileService = new FileService();
            _statisticsService = new StatisticsService();
            _regionService = new RegionService(_statisticsService);
            _csvExportService = new CsvExportService(_fileDialogService);
            _imageExportService = new ImageExportService(_fileDialogService);

            _model = new HeatMapModel();
            TemperatureDataSets = new ObservableCollection<TemperatureData>();
            SelectedCoordinateValues = new ObservableCollection<TemperaturePoint>();

            // Subscribe to file service events
            _fileService.StatusChanged += (sender, message) =>
            {
                StatusText = message;
            };

            _fileService.ProgressChanged += (sender, progress) =>
            {
                BusyMessage = progress.Message;
            };

            // Initialize commands
            OpenFilesCommand = new RelayCommand(_ => LoadData());
            LoadDataCommand = new RelayCommand(_ => LoadData());
            ExportCsvCommand = new RelayCommand(async _ => await ExportAllRegions(),
                _ => SelectedRegions.Count > 0);
            
            ExportImageCommand = new RelayCommand(_ => ExportHeatMapImage(),
                param => SelectedData != null);
            SelectCoordinateCommand = new RelayCommand(SelectCoordinate);
            AddRegionCommand = new RelayCommand(_ => AddSelectionRegion(), _ => HasSelection);
            DeleteRegionCommand = new RelayCommand(_ => DeleteSelectedRegion(), _ => SelectedRegion != null);
            MoveRegionCommand = new RelayCommand(param => ExecuteMoveRegion(param as string), 
                param => CanExecuteMoveRegion(param as string));
            ApplyRegionSizeCommand = new RelayCommand(_ => ApplyRegionSize(), _ => SelectedRegion != null);
            ClearSelectionCommand = new RelayCommand(_ => ClearSelection(), _ => HasSelection);
            RefreshCommand = new RelayCommand(_ => RefreshView());
            ZoomResetCommand = new RelayCommand(_ => ResetZoom());
            RegionWidthUpCommand = new RelayCommand(_ => IncreaseRegionWidth(), _ => SelectedRegion != null);
            RegionWidthDownCommand = new RelayCommand(_ => DecreaseRegionWidth(), _ => SelectedRegion != null && RegionWidth > 1);
            RegionHeightUpCommand = new RelayCommand(_ => IncreaseRegionHeight(), _ => SelectedRegion != null);
            RegionHeightDownCommand = new RelayCommand(_ => DecreaseRegionHeight(), _ => SelectedRegion != null && RegionHeight > 1);
            ExportRegionStatsCommand = new RelayCommand(async _ => await ExportRegionStats(), 
                _ => SelectedRegion != null);
            ExportRegionRawDataCommand = new RelayCommand(async _ => await ExportRegionRawData(), 
                _ => SelectedRegion != null && SelectedData != null);
            ExportAllRegionsCommand = new RelayCommand(async _ => await ExportAllRegions(), 
                _ => SelectedRegions.Count > 0);

            // Initial status
            StatusText = "Ready. Click 'Load Data Files' to begin working with heat maps";
        }

        /// <summary>Loads heatmap files from the data directory.</summary>
        private async void LoadData()
        {
            try
            {
                IsBusy = true;
                BusyMessage = "Loading files...";

                var loadedData = await _fileService.LoadFilesAsync();
                
                foreach (var data in loadedData)
                {
                    TemperatureDataSets.Add(data);
                }
                
                // Select the first data set if none is selected
                if (TemperatureDataSets.Count > 0 && SelectedData == null)
                {
                    SelectedData = TemperatureDataSets[0];
                }
                
                if (loadedData.Count > 0)
                    StatusText = $"Loaded {loadedData.Count} temperature data file(s). Select points or regions to analyze them.";
                else
                    // Update status to guide user - use our helper method to place this in the correct workflow
                    UpdateStatusInstruction();
            }
            catch (Exception ex)
            {
                StatusText = $"Error: {ex.Message}";
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>Handles point selection on the heat map.</summary>
        private void SelectCoordinate(object param)
        {
            if (param is int[] coords && coords.Length == 2)
            {
                SelectedX = coords[0];
                SelectedY = coords[1];
                // This will trigger a recalculation of the selected values
            }
        }

        /// <summary>Updates temperature values at the selected coordinate.</summary>
        private void UpdateSelectedCoordinateValues()
        {
            Dictionary<string, float> values = _statisticsService.GetTemperaturesAtCoordinate(
                TemperatureDataSets, SelectedX, SelectedY);

            SelectedCoordinateValues.Clear();
            foreach (var kvp in values)
            {
                SelectedCoordinateValues.Add(new TemperaturePoint
                {
                    FileName = kvp.Key,
                    Temperature = kvp.Value
                });
            }

            StatusText = $"Showing temperatures at coordinates ({SelectedX}, {SelectedY})";
        }

        /// <summary>Calculates statistics for the current region selection.</summary>
        public void CalculateSelectionStatistics()
        {
            if (!HasSelection)
                return;

            // Clear existing statistics
            RegionStatistics.Clear();

            // Normalize coordinates
            int startX = Math.Min(SelectionStartX, SelectionEndX);
            int endX = Math.Max(SelectionStartX, SelectionEndX);
            int startY = Math.Min(SelectionStartY, SelectionEndY);
            int endY = Math.Max(SelectionStartY, SelectionEndY);

            // Calculate statistics using the service
            var stats = _statisticsService.CalculateRegionStatistics(TemperatureDataSets, startX, startY, endX, endY);
            
            // Add to the UI collection
            foreach (var stat in stats)
            {
                RegionStatistics.Add(stat);
            }

            // Update overall statistics if a data set is selected
            if (SelectedData != null)
            {
                var selectedStat = stats.FirstOrDefault(s => s.FileName == SelectedData.FileName);
                if (selectedStat != null)
                {
                    SelectionAvgTemp = selectedStat.AverageTemperature;
                    SelectionMaxTemp = selectedStat.MaximumTemperature;
                }
            }

            // Provide feedback about the region
            int pixelCount = (endX - startX + 1) * (endY - startY + 1);
            StatusText = $"Selection: ({startX},{startY}) to ({endX},{endY}) - {pixelCount} pixels";
        }

        /// <summary>Adds the current selection as a new region.</summary>
        public void AddSelectionRegion()
        {
            // Get available colors
            string[] fillColors = new[] { "#40FF0000", "#4000FF00", "#400000FF", "#40FFFF00", "#40FF00FF", "#4000FFFF" }; 
            string[] strokeColors = new[] { "#FFFF0000", "#FF00FF00", "#FF0000FF", "#FFFFFF00", "#FFFF00FF", "#FF00FFFF" };
            
            // Choose color based on the number of regions added so far, deleted ones included
            int colorIndex = _regionsAdded % fillColors.Length;
            
            var region = new SelectionRegion
            {
                StartX = Math.Min(SelectionStartX, SelectionEndX),
                StartY = Math.Min(SelectionStartY, SelectionEndY),
                EndX = Math.Max(SelectionStartX, SelectionEndX),
                EndY = Math.Max(SelectionStartY, SelectionEndY),
                Name = $"Region {++_regionsAdded}",
                Color = fillColors[colorIndex],
                StrokeColor = strokeColors[colorIndex]
            };

            // Add to collection
            SelectedRegions.Add(region);
            
            // Set as currently selected region
            SelectedRegion = region;
            
            // Calculate statistics for this region
            CalculateRegionStatistics(region);
        }

        /// <summary>Calculates statistics for a region.</summary>
        private void CalculateRegionStatistics(SelectionRegion region)
        {
            // Calculate statistics for all data sets for this region
            var stats = _statisticsService.CalculateRegionStatistics(
                TemperatureDataSets, 
                region.StartX, region.StartY, region.EndX, region.EndY);
                
            // Add region information to the statistics
            foreach (var stat in stats)
            {
                stat.Region = region.Name;
            }
            
            // Store statistics with the region for future reference
            region.Statistics.Clear();
            foreach (var stat in stats)
            {
                region.Statistics.Add(stat);
            }
            
            // Also update the UI's region statistics
            foreach (var stat in stats)
            {
                RegionStatistics.Add(stat);
            }
            
            // Update status with region selection info
            int pixelCount = (region.EndX - region.StartX + 1) * (region.EndY - region.StartY + 1);
            StatusText = $"Region added: ({region.StartX},{region.StartY}) to ({region.EndX},{region.EndY}) - {pixelCount} pixels";
        }

        /// <summary>Deletes the currently selected region.</summary>
        private void DeleteSelectedRegion()
        {
            if (SelectedRegion == null)
                return;
                
            // Remove associated statistics from RegionStatistics collection
            foreach (var regionStat in SelectedRegion.Statistics)
            {
                var matchingStat = RegionStatistics.FirstOrDefault(s => 
                    s.FileName == regionStat.FileName && s.Region == SelectedRegion.Name);
                    
                if (matchingStat != null)
                {
                    RegionStatistics.Remove(matchingStat);
                }
            }
            
            // Remove from collection
            SelectedRegions.Remove(SelectedRegion);
            
            // Select another region if available
            SelectedRegion = SelectedRegions.Count > 0 ? SelectedRegions[0] : null;
            
            // Update status
            StatusText = "Region deleted";
        }

        /// <summary>Determines if the region can be moved in the specified direction.</summary>
        private bool CanExecuteMoveRegion(string direction)
        {
            if (SelectedRegion == null)
                return false;
                
            return true;
        }
        
        /// <summary>Gets or sets the step size for moving regions.</summary>
        public int MoveStepSize
        {
            get => _moveStepSize;
            set => SetProperty(ref _moveStepSize, value);
        }
        private int _moveStepSize = 1;

        /// <summary>Moves the selected region in the specified direction.</summary>
        private void ExecuteMoveRegion(string direction)
        {
            if (SelectedRegion == null || direction == null)
                return;
                
            // Move by the current step size
            int moveAmount = MoveStepSize;
                
            switch (direction)
            {
                case "Left":
                    SelectedRegion.StartX -= moveAmount;
                    SelectedRegion.EndX -= moveAmount;
                    break;
                    
                case "Right":
                    SelectedRegion.StartX += moveAmount;
                    SelectedRegion.EndX += moveAmount;
                    break;
                    
                case "Down":
                    SelectedRegion.StartY += moveAmount;
                    SelectedRegion.EndY += moveAmount;
                    break;
                    
                case "Up":
                    SelectedRegion.StartY -= moveAmount;
                    SelectedRegion.EndY -= moveAmount;
                    break;
            }
            
            // Update statistics for the moved region
            OnPropertyChanged(nameof(SelectedRegion)); // Force UI update
            NotifyRegionChanged();
            UpdateRegionStatistics(SelectedRegion);
            
            // Update status
            StatusText = $"Moved region {direction.ToLower()} by {moveAmount} to ({SelectedRegion.StartX},{SelectedRegion.StartY})-({SelectedRegion.EndX},{SelectedRegion.EndY})";
        }
        
        /// <summary>Updates the statistics for a moved region.</summary>
        private void UpdateRegionStatistics(SelectionRegion region)
        {
            if (region == null || TemperatureDataSets == null)
                return;
                
            // Clear existing statistics, in the grid too
            foreach (var oldStat in region.Statistics)
            {
                RegionStatistics.Remove(oldStat);
            }
            region.Statistics.Clear();
            
            // Calculate new statistics for the updated region
            var stats = _statisticsService.CalculateRegionStatistics(TemperatureDataSets, 
                region.StartX, region.StartY, region.EndX, region.EndY);
                
            // Store new statistics
            foreach (var stat in stats)
            {
                stat.Region = region.Name;
                region.Statistics.Add(stat);
                RegionStatistics.Add(stat);
            }
            
            // Provide feedback about the moved region
            int pixelCount = (region.EndX - region.StartX + 1) * (region.EndY - region.StartY + 1);
            StatusText = $"Updated region: ({region.StartX},{region.StartY}) to ({region.EndX},{region.EndY}) - {pixelCount} pixels";
        }

        /// <summary>Width of the selected region.</summary>
        public int RegionWidth 
        { 
            get => SelectedRegion != null ? SelectedRegion.EndX - SelectedRegion.StartX + 1 : _regionWidth;
            set
            {
                if (value > 0)
                {
                    // Apply immediately to selected region
                    if (SelectedRegion != null)
                    {
                        // Update the end coordinate based on start + new width - 1
                        SelectedRegion.EndX = SelectedRegion.StartX + value - 1;
                        UpdateRegionStatistics(SelectedRegion);
                        OnPropertyChanged(nameof(RegionWidth));
                        NotifyRegionChanged();
                        StatusText = $"Set region width to {value}";
                    }
                    else
                    {
                        // If no region is selected, update the field
                        _regionWidth = value;
                        OnPropertyChanged(nameof(RegionWidth));
                    }
                }
            }
        }

        /// <summary>Height of the selected region.</summary>
        public int RegionHeight 
        { 
            get => SelectedRegion != null ? SelectedRegion.EndY - SelectedRegion.StartY + 1 : _regionHeight;
            set
            {
                if (value > 0)
                {
                    // Apply immediately to selected region
                    if (SelectedRegion != null)
                    {
                        // Update the end coordinate based on start + new height - 1
                        SelectedRegion.EndY = SelectedRegion.StartY + value - 1;
                        UpdateRegionStatistics(SelectedRegion);
                        OnPropertyChanged(nameof(RegionHeight));
                        NotifyRegionChanged();
                        StatusText = $"Set region height to {value}";
                    }
                    else
                    {
                        // If no region is selected, update the field
                        _regionHeight = value;
                        OnPropertyChanged(nameof(RegionHeight));
                    }
                }
            }
        }

        /// <summary>Applies the width and height inputs to the selected region.</summary>
        private void ApplyRegionSize()
        {
            if (SelectedRegion == null)
                return;
                
            // Use the sizes that the Width and Height boxes show
            if (RegionWidth > 0)
            {
                SelectedRegion.EndX = SelectedRegion.StartX + RegionWidth - 1;
            }
            
            if (RegionHeight > 0)
            {
                SelectedRegion.EndY = SelectedRegion.StartY + RegionHeight - 1;
            }
            
            // Update the statistics for the resized region
            UpdateRegionStatistics(SelectedRegion);
            
            // Force UI update of the region itself
            OnPropertyChanged(nameof(SelectedRegion));
            NotifyRegionChanged();

            // Provide status feedback
            StatusText = $"Updated region size to {RegionWidth}x{RegionHeight}";
        }

        /// <summary>Increases width of the region directly.</summary>
        private void IncreaseRegionWidth()
        {
            if (SelectedRegion == null)
                return;
                
            // Increase width by 1 pixel directly to the right (always allowed)
            SelectedRegion.EndX += 1; // Directly modify the EndX coordinate, no max limit
            
            // Update UI
            OnPropertyChanged(nameof(RegionWidth));
            OnPropertyChanged(nameof(SelectedRegion));
            
            // Notify view to redraw the region
            NotifyRegionChanged();
            
            // Update statistics
            UpdateRegionStatistics(SelectedRegion);
            
            StatusText = $"Increased region width to {RegionWidth}";
        }
        
        /// <summary>Decreases width of the region directly.</summary>
        private void DecreaseRegionWidth()
        {
            if (SelectedRegion == null || RegionWidth <= 1)
                return;
                
            // Decrease width by 1 pixel (from right side)
            SelectedRegion.EndX -= 1; // Directly modify the EndX coordinate
            
            // Update UI
            OnPropertyChanged(nameof(RegionWidth));
            OnPropertyChanged(nameof(SelectedRegion));
            
            // Notify view to redraw the region
            NotifyRegionChanged();
            
            // Update statistics
            UpdateRegionStatistics(SelectedRegion);
            
            StatusText = $"Decreased region width to {RegionWidth}";
        }
        
        /// <summary>Increases height of the region directly.</summary>
        private void IncreaseRegionHeight()
        {
            if (SelectedRegion == null)
                return;
                
            // Increase height by 1 pixel directly downward (always allowed)
            SelectedRegion.EndY += 1; // Directly modify the EndY coordinate, no max limit
            
            // Update UI
            OnPropertyChanged(nameof(RegionHeight));
            OnPropertyChanged(nameof(SelectedRegion));
            
            // Notify view to redraw the region
            NotifyRegionChanged();
            
            // Update statistics
            UpdateRegionStatistics(SelectedRegion);
            
            StatusText = $"Increased region height to {RegionHeight}";
        }
        
        /// <summary>Decreases height of the region directly.</summary>
        private void DecreaseRegionHeight()
        {
            if (SelectedRegion == null || RegionHeight <= 1)
                return;
                
            // Decrease height by 1 pixel (from bottom)
            SelectedRegion.EndY -= 1; // Directly modify the EndY coordinate
            
            // Update UI
            OnPropertyChanged(nameof(RegionHeight));
            OnPropertyChanged(nameof(SelectedRegion));
            
            // Notify view to redraw the region
            NotifyRegionChanged();
            
            // Update statistics
            UpdateRegionStatistics(SelectedRegion);
            
            StatusText = $"Decreased region height to {RegionHeight}";
        }

        /// <summary>Notifies the view that a region has changed and needs redrawing.</summary>
        private void NotifyRegionChanged()
        {
            // Raise an event that the view can listen to
            RegionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Exports statistics for the selected region to CSV.</summary>
        private async Task ExportRegionStats()
        {
            if (SelectedRegion == null)
                return;
                
            try 
            {
                StatusText = $"Exporting statistics for {SelectedRegion.Name}...";
                IsBusy = true;

                var result = await _csvExportService.ExportRegionStatisticsAsync(SelectedRegion);
                if (result)
                {
                    StatusText = $"Successfully exported statistics for {SelectedRegion.Name}";
                }
                else
                {
                    StatusText = "Export cancelled or failed";
                }
            }
            catch (Exception ex)
            {
                StatusText = $"Error exporting statistics: {ex.Message}";
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>Exports raw data for the selected region to CSV.</summary>
        private async Task ExportRegionRawData()
        {
            if (SelectedRegion == null || SelectedData == null)
                return;
                
            try 
            {
                StatusText = $"Exporting raw data for {SelectedRegion.Name} from {SelectedData.FileName}...";
                IsBusy = true;

                var result = await _csvExportService.ExportRegionRawDataAsync(SelectedRegion, SelectedData);
                if (result)
                {
                    StatusText = $"Successfully exported raw data for {SelectedRegion.Name}";
                }
                else
                {
                    StatusText = "Export cancelled or failed";
                }
            }
            catch (Exception ex)
            {
                StatusText = $"Error exporting raw data: {ex.Message}";
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>Exports data for all regions to a single CSV.</summary>
        private async Task ExportAllRegions()
        {
            if (SelectedRegions == null || !SelectedRegions.Any())
                return;

            try
            {
                IsBusy = true;
                StatusText = "Exporting all regions...";
                BusyMessage = "Please wait while the export is being prepared.";

                var result = await _csvExportService.ExportAllRegionsAsync(SelectedRegions);
                if (result)
                {
                    StatusText = "Successfully exported all regions";
                }
                else
                {
                    StatusText = "Export cancelled or failed";
                }
            }
            catch (Exception ex)
            {
                StatusText = $"Error exporting all regions: {ex.Message}";
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>Saves a captured heat map image including region indicators.</summary>
        public async Task<bool> SaveCapturedImage(BitmapSource image)
        {
            if (image == null || SelectedData == null)
                return false;

            try
            {
                IsBusy = true;
                StatusText = "Saving heat map image...";

                // Generate a default filename based on the current data and timestamp
                string fileName = $"{SelectedData.FileName}_HeatMap_{DateTime.Now:yyyyMMdd_HHmmss}.png";

                var result = await _imageExportService.ExportImageAsync(image, fileName);
                if (result)
                {
                    StatusText = $"Successfully saved heat map image";
                }
                else
                {
                    StatusText = "Image export cancelled or failed";
                }
                return result;
            }
            catch (Exception ex)
            {
                StatusText = $"Error exporting image: {ex.Message}";
                return false;
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void ExportHeatMapImage()
        {
            // Request the view to capture the heat map with regions
            ImageExportRequested?.Invoke(this, new ImageExportRequestedEventArgs(true));

            // Update status while we wait for the capture
            StatusText = "Preparing to export heat map image with regions...";
        }

        /// <summary>Updates the status text with the appropriate instruction based on current state.</summary>
        private void UpdateStatusInstruction()
        {
            if (TemperatureDataSets.Count == 0)
            {
                StatusText = "Click 'Load Data Files' to begin working with heat maps";
                return;
            }
            
            if (SelectedData == null)
            {
                StatusText = "Select a file from the list to view its heat map";
                return;
            }
            
            // Prioritize creating a selection/region before configuring
            if (SelectedRegions.Count == 0)
            {
                StatusText = "Click and drag on the heat map to create a region selection";
                return;
            }
            
            // If there's a selection but no saved region, prompt to add one
            if (HasSelection)
            {
                StatusText = "Click 'Add Region' to save this selection, or hold Ctrl during selection to automatically create a region";
                return;
            }
            
            // If a region is selected, guide them to configure it
            if (SelectedRegion != null)
            {
                StatusText = $"Region '{SelectedRegion.Name}' selected. Use the controls in the Regions tab to modify it";
                return;
            }
            
            // Default message for heat map settings
            StatusText = "Use the Heat Map controls to adjust brightness and zoom";
        }

        /// <summary>Clears the current selection.</summary>
        private void ClearSelection()
        {
            HasSelection = false;
            SelectionStartX = 0;
            SelectionStartY = 0;
            SelectionEndX = 0;
            SelectionEndY = 0;
            
            // Clear statistics
            RegionStatistics.Clear();
            NotifyRegionChanged();
            
            StatusText = "Selection cleared";
        }
        
        /// <summary>Refreshes the current view.</summary>
        private void RefreshView()
        {
            // Re-apply current zoom and brightness setting to the image
            if (SelectedData != null)
            {
                // Force a refresh of the heat map image
                OnPropertyChanged(nameof(SelectedHeatMap));
                StatusText = "View refreshed";
            }
        }

        /// <summary>Resets the zoom level to default.</summary>
        private void ResetZoom()
        {
            Zoom = 4;
            StatusText = "Zoom reset to default";
        }
    }
}
