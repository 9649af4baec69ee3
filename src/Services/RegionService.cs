using HeatMapViewer.Models;
using HeatMapViewer.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace HeatMapViewer.Services
{
    public class RegionService
    {
        private readonly StatisticsService _statisticsService;

        public RegionService(StatisticsService statisticsService)
        {
            _statisticsService = statisticsService;
        }

        public SelectionRegion CreateRegion(int startX, int endX, int startY, int endY, int regionCount,
            ObservableCollection<TemperatureData> dataSets)
        {
            // Ensure proper sorting of coordinates
            int minX = Math.Min(startX, endX);
            int maxX = Math.Max(startX, endX);
            int minY = Math.Min(startY, endY);
            int maxY = Math.Max(startY, endY);

            // Create color options (semi-transparent fills and solid strokes)
            var colorOptions = new[] {
                "#40FF0000", // Semi-transparent Red
                "#4000FF00", // Semi-transparent Green
                "#400000FF", // Semi-transparent Blue
                "#40FFFF00", // Semi-transparent Yellow
                "#40FF00FF", // Semi-transparent Magenta
                "#4000FFFF"  // Semi-transparent Cyan
            };

            // Strokes should be fully opaque
            var strokeOptions = new[] {
                "#FFFF0000", // Solid Red
                "#FF00FF00", // Solid Green
                "#FF0000FF", // Solid Blue
                "#FFFFFF00", // Solid Yellow
                "#FFFF00FF", // Solid Magenta
                "#FF00FFFF"  // Solid Cyan
            };

            // Rotate through colors
            int index = regionCount % colorOptions.Length;

            var region = new SelectionRegion
            {
                StartX = minX,
                StartY = minY,
                EndX = maxX,
                EndY = maxY,
                Name = $"Region {regionCount + 1}",
                Color = colorOptions[index],
                StrokeColor = strokeOptions[index]
            };

            // Calculate statistics for all files
            var stats = _statisticsService.CalculateRegionStatistics(dataSets, minX, minY, maxX, maxY);
            foreach (var stat in stats)
            {
                region.Statistics.Add(stat);
            }

            return region;
        }

        public void SaveRegions(ObservableCollection<SelectionRegion> regions)
        {
        }
    }
}
