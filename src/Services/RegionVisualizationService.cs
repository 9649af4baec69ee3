/*
 * Keeps WPF overlay shapes on a canvas lined up with cells of the temperature grid shown in an
 * image. Every position goes through CoordinateHelper.DataToCanvasCoordinates with the image's
 * ActualWidth and ActualHeight and the TemperatureData grid size, so the methods need calling
 * again whenever the displayed image changes size. UpdateSelectionRectangle moves the one shared
 * selection rectangle, DrawAllRegions rebuilds one tagged rectangle per region in the view model,
 * and UpdateTestMarkers repositions rectangles tagged as markers. Diagnostics go to the optional
 * log callback.
 */
using HeatMapViewer.Models;
using HeatMapViewer.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace HeatMapViewer.Services
{
    public class RegionVisualizationService
    {
        private readonly Canvas _canvas;
        private readonly Image _image;
        private readonly Rectangle _selectionRect;
        /// <summary>
        /// Defaults to a do-nothing delegate, so the methods call it without null checks.
        /// </summary>
        private readonly Action<string> _logAction;

        public RegionVisualizationService(Canvas canvas, Image image, Rectangle selectionRect, Action<string>? logAction = null)
        {
            _canvas = canvas ?? throw new ArgumentNullException(nameof(canvas));
            _image = image ?? throw new ArgumentNullException(nameof(image));
            _selectionRect = selectionRect ?? throw new ArgumentNullException(nameof(selectionRect));
            _logAction = logAction ?? ((msg) => { });
        }
        /// <summary>
        /// The rectangle is collapsed rather than removed when there is no view model or no
        /// selection, so it stays on the canvas for later use.
        /// </summary>
        public void UpdateSelectionRectangle(MainViewModel viewModel)
        {
            if (viewModel == null || !viewModel.HasSelection)
            {
                _selectionRect.Visibility = Visibility.Collapsed;
                return;
            }

            // Use the CoordinateHelper for accurate positioning
            var startPoint = Helpers.CoordinateHelper.DataToCanvasCoordinates(
                new Point(Math.Min(viewModel.SelectionStartX, viewModel.SelectionEndX), Math.Min(viewModel.SelectionStartY, viewModel.SelectionEndY)),
                _image.ActualWidth, _image.ActualHeight, TemperatureData.Width, TemperatureData.Height);

            // Min and max order the selection corners whichever way it was dragged; adding 1 to
            // the larger corner turns the inclusive last cell into the coordinate just past it, so
            // a selection from 3 to 3 converts points 3 and 4 rather than the same point twice.
            var endPoint = Helpers.CoordinateHelper.DataToCanvasCoordinates(
                new Point(Math.Max(viewModel.SelectionStartX, viewModel.SelectionEndX) + 1, Math.Max(viewModel.SelectionStartY, viewModel.SelectionEndY) + 1),
                _image.ActualWidth, _image.ActualHeight, TemperatureData.Width, TemperatureData.Height);

            // Calculate selection rectangle dimensions
            double rectWidth = Math.Abs(endPoint.X - startPoint.X);
            double rectHeight = Math.Abs(endPoint.Y - startPoint.Y);

            // Abs and Min keep the size non-negative and the corner at the smaller value whatever
            // order the converted points come back in.
            double left = Math.Min(startPoint.X, endPoint.X);
            double top = Math.Min(startPoint.Y, endPoint.Y);

            // Update the selection rectangle
            _selectionRect.Width = rectWidth;
            _selectionRect.Height = rectHeight;
            Canvas.SetLeft(_selectionRect, left);
            Canvas.SetTop(_selectionRect, top);
            _selectionRect.Visibility = Visibility.Visible;

            _logAction($"Updated selection rectangle: ({left},{top}) {rectWidth}x{rectHeight}");
        }
        /// <summary>
        /// Removes only rectangles whose Tag is a SelectionRegion and appends a freshly built
        /// rectangle for each entry in viewModel.SelectedRegions; everything else on the canvas
        /// survives.
        /// </summary>
        public void DrawAllRegions(MainViewModel viewModel)
        {
            if (viewModel == null) return;

            _logAction($"Drawing regions - Image size: {_image.ActualWidth}x{_image.ActualHeight}");

            // Capture all elements other than region rectangles so they can be preserved
            int originalCount = _canvas.Children.Count;
            var essentialElements = new List<UIElement>();

            // Elements to keep are gathered first because Children cannot be modified while it is
            // being enumerated. Kept are the selection rectangle, every non-rectangle element and
            // every rectangle whose Tag is not a SelectionRegion, markers included.
            foreach (UIElement element in _canvas.Children)
            {
                bool keepElement = false;

                // Always keep the selection rectangle
                if (element == _selectionRect)
                {
                    keepElement = true;
                    _logAction("Keeping selection rectangle");
                }
                else if (element is Rectangle rectElement)
                {
                    // Keep markers
                    if (rectElement.Tag is string tagStr && tagStr.StartsWith("Marker"))
                    {
                        keepElement = true;
                        _logAction($"Keeping marker: {tagStr}");
                    }
                    // Keep any rectangle that isn't tagged with a region
                    else if (!(rectElement.Tag is ViewModels.SelectionRegion))
                    {
                        keepElement = true;
                    }
                }
                else
                {
                    keepElement = true;
                    _logAction($"Keeping non-rectangle element: {element.GetType().Name}");
                }

                if (keepElement)
                {
                    essentialElements.Add(element);
                }
            }

            // Clear everything and re-add essential elements
            _canvas.Children.Clear();
            _logAction("Canvas cleared completely");

            // Re-add all essential elements
            foreach (var element in essentialElements)
            {
                // Kept elements go back in their original order and region rectangles are appended
                // after them, so regions draw above them unless ZIndex says otherwise.
                _canvas.Children.Add(element);
            }

            _logAction($"Restored {essentialElements.Count} elements");

            // Now add rectangles for each region
            int addedCount = 0;
            foreach (var region in viewModel.SelectedRegions)
            {
                try
                {
                    // addedCount only grows on success, so rectangle names stay numbered without
                    // gaps even when a region fails.
                    var rect = CreateRegionRectangle(region, addedCount);
                    _canvas.Children.Add(rect);
                    addedCount++;
                }
                catch (Exception ex)
                {
                    // A failing region is logged and skipped; the remaining regions are still
                    // drawn.
                    _logAction($"Failed to draw region: {ex.Message}");
                }
            }

            _logAction($"Drew {addedCount} regions. Canvas now has {_canvas.Children.Count} elements (was {originalCount})");
        }


        /// <summary>
        /// Builds but does not add the rectangle. It uses the same corner conversion as the
        /// selection rectangle, so a region and a selection over the same cells overlap exactly;
        /// the Tag set to the region is what lets DrawAllRegions remove it on the next redraw.
        /// </summary>
        public Rectangle CreateRegionRectangle(ViewModels.SelectionRegion region, int index)
        {
            // Use the CoordinateHelper for consistent coordinate transformation
            var startPoint = Helpers.CoordinateHelper.DataToCanvasCoordinates(
                new Point(Math.Min(region.StartX, region.EndX), Math.Min(region.StartY, region.EndY)),
                _image.ActualWidth, _image.ActualHeight, TemperatureData.Width, TemperatureData.Height);

            var endPoint = Helpers.CoordinateHelper.DataToCanvasCoordinates(
                new Point(Math.Max(region.StartX, region.EndX) + 1, Math.Max(region.StartY, region.EndY) + 1),
                _image.ActualWidth, _image.ActualHeight, TemperatureData.Width, TemperatureData.Height);

            // Calculate rectangle dimensions
            double rectWidth = Math.Abs(endPoint.X - startPoint.X);
            double rectHeight = Math.Abs(endPoint.Y - startPoint.Y);

            // Calculate top-left corner
            double left = Math.Min(startPoint.X, endPoint.X);
            double top = Math.Min(startPoint.Y, endPoint.Y);

            // Create rectangle with explicit properties
            var rectangle = new Rectangle
            {
                Width = rectWidth,
                Height = rectHeight,
                Tag = region,
                Name = $"RegionRect_{index}"
            };

            // Set colors with more robust approach
            try
            {
                // Try using the string colors from the region
                var fillColor = (Color)ColorConverter.ConvertFromString(region.Color);
                // Both colour strings are parsed inside one try, so an unparsable fill or stroke
                // sends the whole rectangle to the fallback red.
                var strokeColor = (Color)ColorConverter.ConvertFromString(region.StrokeColor);

                rectangle.Fill = new SolidColorBrush(fillColor);
                rectangle.Stroke = new SolidColorBrush(strokeColor);
                rectangle.StrokeThickness = 2;

                _logAction($"Set region colors - fill: {region.Color}, stroke: {region.StrokeColor}");
            }
            catch (Exception ex)
            {
                // Fallback to hard-coded color if there's an error
                _logAction($"Error setting colors: {ex.Message}");
                // Alpha 64 of 255 makes the fill roughly 25% opaque.
                rectangle.Fill = new SolidColorBrush(Color.FromArgb(64, 255, 0, 0)); // Semi-transparent red
                rectangle.Stroke = Brushes.Red;
                rectangle.StrokeThickness = 2;
            }

            // Position the rectangle on the canvas
            Canvas.SetLeft(rectangle, left);
            Canvas.SetTop(rectangle, top);

            // Log the rectangle creation
            _logAction($"Added region {index} at ({left:F1},{top:F1}) with size {rectWidth:F1}x{rectHeight:F1}");

            return rectangle;
        }
        /// <summary>
        /// Markers are rectangles other than the selection rectangle whose string Tag starts with
        /// Marker, taken in canvas child order and paired by index with the fixed test points;
        /// markers beyond the fourth are left where they are.
        /// </summary>
        public void UpdateTestMarkers()
        {
            // Get all test markers
            var markers = new List<Rectangle>();
            foreach (var child in _canvas.Children)
            {
                if (child is Rectangle rect && rect != _selectionRect && rect.Tag is string tagStr && tagStr.StartsWith("Marker"))
                {
                    markers.Add(rect);
                }
            }

            if (markers.Count == 0)
            {
                _logAction("No markers found to update");
                return;
            }

            // Without an image source there is nothing to align to, so the markers keep their
            // positions.
            var bitmapSource = _image.Source;
            if (bitmapSource == null) return;

            // Display scaling
            double scaleX = _image.ActualWidth / bitmapSource.Width;
            double scaleY = _image.ActualHeight / bitmapSource.Height;
            double scale = Math.Min(scaleX, scaleY);

            // Render area offset
            double offsetX = (_image.ActualWidth - (bitmapSource.Width * scale)) / 2;
            double offsetY = (_image.ActualHeight - (bitmapSource.Height * scale)) / 2;

            _logAction($"Updating markers with scale={scale}, offsetX={offsetX}, offsetY={offsetY}");

            // Update markers using CoordinateHelper
            var testPoints = new[]
            {
        new Point(0, 0),     // Top-left
        new Point(159, 0),   // Top-right
        new Point(0, 119),   // Bottom-left
        new Point(159, 119)  // Bottom-right
    };

            for (int i = 0; i < Math.Min(testPoints.Length, markers.Count); i++)
            {
                var marker = markers[i];
                // Width is truncated to an int and halved with integer division to centre the
                // marker on the converted point, e.g. a width of 7 gives an offset of 3, leaving
                // the centre half a unit past the point.
                int size = (int)marker.Width;

                var pt = Helpers.CoordinateHelper.DataToCanvasCoordinates(
                    testPoints[i],
                    _image.ActualWidth, _image.ActualHeight, TemperatureData.Width, TemperatureData.Height);

                double left = pt.X - (size / 2);
                double top = pt.Y - (size / 2);

                Canvas.SetLeft(marker, left);
                Canvas.SetTop(marker, top);
                _logAction($"Updated marker {i} to position: left={left}, top={top}");
            }
        }
        }
}
