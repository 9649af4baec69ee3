using System;
using System.Globalization;
using System.IO;
using System.Linq;
using HeatMapViewer.Models;
using HeatMapViewer.ViewModels;

namespace HeatMapViewer.Tests
{
    /// <summary>Thermal files written for a test, and a view model holding them as if loaded.</summary>
    internal static class TestData
    {
        /// <summary>x + 160·y: every cell differs, so averages and corners are easy to work out.</summary>
        public static float Ramp(int x, int y) => x + 160 * y;

        public static string WriteFile(string name, Func<int, int, float> temperature, int columns = 160)
        {
            string folder = Path.Combine(Path.GetTempPath(), "HeatMapViewer.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name + ".csv");
            File.WriteAllLines(path, Enumerable.Range(0, 120).Select(y => string.Join(",",
                Enumerable.Range(0, columns).Select(x => temperature(x, y).ToString(CultureInfo.InvariantCulture)))));
            return path;
        }

        /// <summary>A view model with "ramp" (selected) and "flat" (20 everywhere) loaded.</summary>
        public static MainViewModel ViewModelWithFiles()
        {
            var viewModel = new MainViewModel();
            viewModel.TemperatureDataSets.Add(new TemperatureData(WriteFile("ramp", Ramp)));
            viewModel.TemperatureDataSets.Add(new TemperatureData(WriteFile("flat", (x, y) => 20)));
            viewModel.SelectedData = viewModel.TemperatureDataSets[0];
            return viewModel;
        }

        /// <summary>What a drag on the heat map leaves in the view model.</summary>
        public static void Drag(MainViewModel viewModel, int startX, int startY, int endX, int endY)
        {
            viewModel.SelectionStartX = startX;
            viewModel.SelectionStartY = startY;
            viewModel.SelectionEndX = endX;
            viewModel.SelectionEndY = endY;
            viewModel.HasSelection = true;
        }

        /// <summary>A drag, then Add Region; returns the new region.</summary>
        public static SelectionRegion AddRegion(MainViewModel viewModel, int startX, int startY, int endX, int endY)
        {
            Drag(viewModel, startX, startY, endX, endY);
            viewModel.AddRegionCommand.Execute(null);
            return viewModel.SelectedRegion;
        }
    }
}
