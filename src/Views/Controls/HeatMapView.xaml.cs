/*
 * Turns mouse gestures on the heat-map image into selections on the 160×120 data grid and renders
 * the current view to a bitmap for export. A press records the start corner and captures the
 * mouse. Moves during a drag resize the on-screen rectangle and update the view model's end cell;
 * moves otherwise report the hovered cell. A release computes statistics and, with Ctrl held,
 * stores the region. When DataContext changes, the RegionChanged, ImageExportRequested and
 * SelectedRegions subscriptions move to the new MainViewModel. Image resizes, zoom changes and
 * region collection changes all lead to DrawAllRegions on the shared RegionVisualizationService.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using HeatMapViewer.Helpers;
using HeatMapViewer.Models;
using HeatMapViewer.ViewModels;
using HeatMapViewer.Services;

namespace HeatMapViewer.Views.Controls
{
    /// <summary>
    /// Holds the corner cells of the current drag in data-grid coordinates, in the order the drag
    /// produced them. The start is where the button went down, so StartX can exceed EndX when
    /// dragging left or up.
    /// </summary>
    public class SelectionChangedEventArgs : EventArgs
    {
        public int StartX { get; }
        public int StartY { get; }
        public int EndX { get; }
        public int EndY { get; }

        public SelectionChangedEventArgs(int startX, int startY, int endX, int endY)
        {
            StartX = startX;
            StartY = startY;
            EndX = endX;
            EndY = endY;
        }
    }

    /// <summary>
    /// Raised once on release; AddRegion reflects whether Ctrl was held at that moment, not when
    /// the drag began.
    /// </summary>
    public class SelectionCompletedEventArgs : SelectionChangedEventArgs
    {
        public bool AddRegion { get; }

        public SelectionCompletedEventArgs(int startX, int startY, int endX, int endY, bool addRegion)
            : base(startX, startY, endX, endY)
        {
            AddRegion = addRegion;
        }
    }

    public partial class HeatMapView : UserControl
    {
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
        public event EventHandler<SelectionCompletedEventArgs> SelectionCompleted;
        /// <summary>
        /// True from MouseDown until MouseUp; it decides whether MouseMove resizes the selection or
        /// reports the hovered cell.
        /// </summary>
        private bool isDragging;
        /// <summary>
        /// Press position in the image's own device-independent units, kept so each move can
        /// rebuild the rectangle from this fixed corner.
        /// </summary>
        private Point startPoint;
        /// <summary>
        /// Built once in the constructor around the canvas, image and rectangle. Every redraw path
        /// in this control goes through it, passing the current view model.
        /// </summary>
        private RegionVisualizationService _regionVisualizationService;
        private readonly IFileDialogService _fileDialogService;
        private readonly ImageExportService _imageExportService;
        /// <summary>The current view model's SelectedRegions handler, kept so a switch can remove it.</summary>
        private NotifyCollectionChangedEventHandler _regionsChangedHandler;

        public HeatMapView()
        {
            InitializeComponent();

            // Initialize services
            _fileDialogService = new FileDialogService();
            _imageExportService = new ImageExportService(_fileDialogService);

            // Initialize the region visualization service
            _regionVisualizationService = new RegionVisualizationService(
                SelectionCanvas,
                HeatMapImage,
                SelectionRect,
                LogMessage);

            // Add a size-changed handler to update the regions when view size changes
            this.HeatMapImage.SizeChanged += (s, e) =>
            {
                // The first layout pass and a collapsed image report zero size; a redraw at that
                // point would have no area to place regions in.
                if (this.HeatMapImage.ActualWidth > 0 && this.HeatMapImage.ActualHeight > 0)
                {
                    var vm = this.DataContext as MainViewModel;
                    if (vm != null)
                    {
                        _regionVisualizationService.DrawAllRegions(vm);
                    }
                }
            };

            // Handle data context changes
            this.DataContextChanged += (s, e) =>
            {
                // Unsubscribe from old view model if it exists
                if (e.OldValue is MainViewModel oldVM)
                {
                    // Removing the handlers from the previous view model stops its events from
                    // reaching this control after the switch.
                    oldVM.RegionChanged -= ViewModel_RegionChanged;
                    oldVM.ImageExportRequested -= ViewModel_ImageExportRequested;
                    oldVM.SelectedRegions.CollectionChanged -= _regionsChangedHandler;
                }

                // Subscribe to new view model
                if (e.NewValue is MainViewModel newVM)
                {
                    newVM.RegionChanged += ViewModel_RegionChanged;
                    newVM.ImageExportRequested += ViewModel_ImageExportRequested;

                    // Also listen for collection changes on SelectedRegions
                    // This catches when layers are added/removed without the RegionChanged event firing
                    _regionsChangedHandler = (sender, args) =>
                    {
                        // The lambda captures newVM, so it redraws from the view model that owns
                        // the collection rather than reading DataContext when the change happens.
                        _regionVisualizationService.DrawAllRegions(newVM);
                    };
                    newVM.SelectedRegions.CollectionChanged += _regionsChangedHandler;
                }
            };
        }

        // Local logging function that includes the view type
        private void LogMessage(string message)
        {
            // Also passed to the region service as its logger, so both write console output with
            // the same prefix.
            System.Console.WriteLine($"[HeatMapView] {message}");
        }

        private void ViewModel_RegionChanged(object sender, EventArgs e)
        {
            // Redraw the selection and the regions when a region or the selection changes
            var vm = this.DataContext as MainViewModel;
            if (vm != null)
            {
                // Reads DataContext rather than the sender, so the redraw uses whichever view
                // model is current.
                _regionVisualizationService.UpdateSelectionRectangle(vm);
                _regionVisualizationService.DrawAllRegions(vm);
                LogMessage("Redrawing regions due to RegionChanged event");
            }
        }

        /// <summary>
        /// An async void event handler. Every failure is caught and shown in StatusText, and the
        /// finally block always clears IsBusy so the overlay disappears; BusyMessage is left as it
        /// was.
        /// </summary>
        private async void ViewModel_ImageExportRequested(object sender, ImageExportRequestedEventArgs e)
        {
            var viewModel = this.DataContext as MainViewModel;
            if (viewModel != null)
            {
                try
                {
                    viewModel.IsBusy = true;
                    viewModel.BusyMessage = "Capturing and exporting heat map image...";
                    
                    // Create a bitmap of the current view (heat map + selection)
                    int width = (int)HeatMapImage.ActualWidth;
                    // The sizes are truncated to whole units and the bitmap uses 96 DPI, so one
                    // unit equals one pixel: at zoom 4 the image is 640×480 and so is the export.
                    // Before layout the size is zero, the RenderTargetBitmap constructor throws,
                    // and the catch reports the error.
                    int height = (int)HeatMapImage.ActualHeight;
                    
                    RenderTargetBitmap renderBitmap = new RenderTargetBitmap(
                        width, height, 96, 96, PixelFormats.Pbgra32);
                    
                    // Create a container to hold both the image and selection
                    ContainerVisual containerVisual = new ContainerVisual();
                    
                    HeatMapImage.TransformToVisual(HeatMapImage.Parent as Visual).Transform(new Point(0, 0));
                    
                    // Add the heat map
                    DrawingVisual drawingVisual = new DrawingVisual();
                    using (DrawingContext dc = drawingVisual.RenderOpen())
                    {
                        if (viewModel.SelectedData != null)
                        {
                            var heatMap = viewModel.SelectedHeatMap;
                            if (heatMap != null)
                            {
                                // Draws the view model's source bitmap stretched to the on-screen
                                // size, matching the Image element's Stretch="Fill". Without a
                                // selected data set, this bottom layer stays transparent.
                                dc.DrawImage(heatMap, new Rect(0, 0, width, height));
                            }
                        }
                    }
                    containerVisual.Children.Add(drawingVisual);
                    
                    // Add the selection overlays (within the canvas)
                    if (SelectionCanvas.Children.Count > 0)
                    {
                        // Create a drawing visual for the selection
                        DrawingVisual selectionVisual = new DrawingVisual();
                        using (DrawingContext dc = selectionVisual.RenderOpen())
                        {
                            // Render the canvas into its own bitmap and draw it on top
                            RenderTargetBitmap canvasRenderBitmap = new RenderTargetBitmap(
                                width, height, 96, 96, PixelFormats.Pbgra32);
                            
                            // The canvas shares the image's grid cell and its shapes are placed in
                            // image coordinates, so rendering it at the same size lines the
                            // overlay up with the heat map.
                            canvasRenderBitmap.Render(SelectionCanvas);
                            dc.DrawImage(canvasRenderBitmap, new Rect(0, 0, width, height));
                        }
                        // Children of a ContainerVisual render in order, so adding the overlay
                        // second keeps it on top of the heat map.
                        containerVisual.Children.Add(selectionVisual);
                    }
                    
                    // Render the combined visual
                    renderBitmap.Render(containerVisual);
                    
                    // Now we have a bitmap with both the image and selections
                    await viewModel.SaveCapturedImage(renderBitmap);
                }
                catch (Exception ex)
                {
                    viewModel.StatusText = $"Error exporting heat map image: {ex.Message}";
                    LogMessage($"Error exporting image: {ex.Message}");
                }
                finally
                {
                    viewModel.IsBusy = false;
                }
            }
        }

        private void ZoomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider's XAML value can raise this while InitializeComponent is still running,
            // before HeatMapImage is connected; the null check skips that call.
            if (HeatMapImage == null)
                return;
            double scale = e.NewValue;
            // The base of 160×120 matches the data grid, so each cell covers scale units on
            // screen. The slider's range of 1 to 10 gives sizes from 160×120 up to 1600×1200, and
            // a value of 2.5 gives 400×300.
            HeatMapImage.Width = TemperatureData.Width * scale;
            HeatMapImage.Height = TemperatureData.Height * scale;
            var vm = this.DataContext as MainViewModel;
            if (vm != null)
            {
                _regionVisualizationService.UpdateSelectionRectangle(vm);
                // Both calls run after the new size is set, so the overlays follow the resized
                // image.
                _regionVisualizationService.DrawAllRegions(vm); // Redraw regions with new scale
            }
        }

        private void HeatMapImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var viewModel = this.DataContext as MainViewModel;
            if (viewModel == null)
                return;
            // Taken relative to the image, so the point stays correct whatever the scroll
            // position.
            startPoint = e.GetPosition(HeatMapImage);
            Point dataPoint = CoordinateHelper.CanvasToDataCoordinates(startPoint,
                HeatMapImage.ActualWidth, HeatMapImage.ActualHeight, TemperatureData.Width, TemperatureData.Height);

            viewModel.SelectionStartX = (int)dataPoint.X;
            // The int cast drops the fractional part of the converted position, leaving a whole
            // cell index.
            viewModel.SelectionStartY = (int)dataPoint.Y;
            // A new press drops the earlier drag's selection; the first move sets it again.
            viewModel.HasSelection = false;

            // Starting at zero size keeps the previous rectangle from showing at its old size
            // before the first move.
            SelectionRect.Width = 0;
            SelectionRect.Height = 0;
            SelectionRect.Visibility = Visibility.Visible;
            Canvas.SetLeft(SelectionRect, startPoint.X);
            Canvas.SetTop(SelectionRect, startPoint.Y);
            isDragging = true;
            // Capture keeps MouseMove and MouseUp arriving while the pointer is outside the image,
            // so a release elsewhere still ends the drag.
            HeatMapImage.CaptureMouse();

            LogMessage($"Mouse down at ({startPoint.X}, {startPoint.Y}), data coordinates: ({dataPoint.X}, {dataPoint.Y})");
        }

        private void HeatMapImage_MouseMove(object sender, MouseEventArgs e)
        {
            var viewModel = this.DataContext as MainViewModel;
            if (viewModel == null)
                return;
            Point currentPoint = e.GetPosition(HeatMapImage);
            if (isDragging)
            {
                // Update selection rect
                double width = Math.Abs(currentPoint.X - startPoint.X);
                // The rectangle is rebuilt from the fixed corner on every move. Pressing at (100,
                // 50) and moving to (60, 80) gives left 60, top 50, width 40 and height 30.
                double height = Math.Abs(currentPoint.Y - startPoint.Y);
                double left = Math.Min(currentPoint.X, startPoint.X);
                double top = Math.Min(currentPoint.Y, startPoint.Y);
                SelectionRect.Width = width;
                SelectionRect.Height = height;
                Canvas.SetLeft(SelectionRect, left);
                Canvas.SetTop(SelectionRect, top);

                // Update selection ending
                Point dataPoint = CoordinateHelper.CanvasToDataCoordinates(currentPoint,
                    HeatMapImage.ActualWidth, HeatMapImage.ActualHeight, TemperatureData.Width, TemperatureData.Height);
                viewModel.SelectionEndX = (int)dataPoint.X;
                viewModel.SelectionEndY = (int)dataPoint.Y;
                // HasSelection is set here once the pointer moves during a drag; MouseUp checks it
                // before computing statistics.
                viewModel.HasSelection = true;

                // Raise event to SelectionChanged
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(
                    viewModel.SelectionStartX,
                    viewModel.SelectionStartY,
                    viewModel.SelectionEndX,
                    viewModel.SelectionEndY));
            }
            else if (HeatMapImage.IsMouseOver)
            {
                // hover cursor loc
                Point dataPoint = CoordinateHelper.CanvasToDataCoordinates(currentPoint,
                    HeatMapImage.ActualWidth, HeatMapImage.ActualHeight, TemperatureData.Width, TemperatureData.Height);
                // The hovered cell is updated only when no drag is in progress, so value readout
                // pauses while selecting.
                viewModel.SelectedX = (int)dataPoint.X;
                viewModel.SelectedY = (int)dataPoint.Y;
            }
        }

        private void HeatMapImage_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // A release with no preceding press on the image is ignored.
            if (isDragging)
            {
                LogMessage($"Mouse up, selection finished");
                var viewModel = this.DataContext as MainViewModel;
                if (viewModel != null)
                {
                    // Statistics are computed before SelectionCompleted is raised, so subscribers
                    // can read them from the view model.
                    if (viewModel.HasSelection)
                    {
                        // Calculate final values when mouse is released
                        viewModel.CalculateSelectionStatistics();

                        // Check if Ctrl key is pressed to add the region to our collection
                        bool addRegion = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);

                        // Fire the SelectionCompleted event
                        SelectionCompleted?.Invoke(this, new SelectionCompletedEventArgs(
                            viewModel.SelectionStartX,
                            viewModel.SelectionStartY,
                            viewModel.SelectionEndX,
                            viewModel.SelectionEndY,
                            addRegion));

                        // If Ctrl is pressed, add the region to the MainViewModel
                        if (addRegion)
                        {
                            // Ctrl is read at release time through Keyboard.IsKeyDown. The region
                            // is stored first, then all overlays are redrawn so the new one
                            // appears at once.
                            viewModel.AddSelectionRegion();
                            
                            // Update the visual display of regions
                            _regionVisualizationService.DrawAllRegions(viewModel);
                        }
                    }
                }

                // The drag ends and capture is released even without a view model or a selection,
                // so the next press starts clean; the rectangle itself stays visible.
                isDragging = false;
                HeatMapImage.ReleaseMouseCapture();
            }
        }

        public void RefreshRegions()
        {
            var vm = this.DataContext as MainViewModel;
            if (vm != null)
            {
                // Lets other code force a full redraw of the region overlays; it does nothing when
                // DataContext is not a MainViewModel.
                _regionVisualizationService.DrawAllRegions(vm);
            }
        }
    }
}
