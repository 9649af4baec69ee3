using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows;
using HeatMapViewer.Models;

namespace HeatMapViewer.ViewModels
{
    /// <summary>Event arguments for image export requests.</summary>
    public class ImageExportRequestedEventArgs : EventArgs
    {
        public bool ExportWithRegions { get; }
        
        public ImageExportRequestedEventArgs(bool exportWithRegions)
        {
            ExportWithRegions = exportWithRegions;
        }
    }

    /// <summary>Represents a selected region on the heat map.</summary>
    public class SelectionRegion : ViewModelBase
    {
        /// <summary>Name of the region.</summary>
        private string _name;
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public int StartX { get; set; }
        public int StartY { get; set; }
        public int EndX { get; set; }
        public int EndY { get; set; }
        
        /// <summary>Color used to display this region.</summary>
        private string _color = "#FFFFFF";
        public string Color
        {
            get => _color;
            set => SetProperty(ref _color, value);
        }

        /// <summary>Stroke color used to display this region.</summary>
        private string _strokeColor = "#FFFFFF";
        public string StrokeColor
        {
            get => _strokeColor;
            set => SetProperty(ref _strokeColor, value);
        }

        /// <summary>Statistics for this region.</summary>
        private ObservableCollection<TemperatureStatistic> _statistics = new();
        public ObservableCollection<TemperatureStatistic> Statistics
        {
            get => _statistics;
            set => SetProperty(ref _statistics, value);
        }
    }
}
