using System;
using System.Windows;

namespace HeatMapViewer.Helpers
{
    /// <summary>
    /// Converts between data cells and positions on the heat map image, which stretches the whole
    /// grid over its size (Stretch="Fill") with y growing downward. Each axis is converted alone.
    /// </summary>
    public static class CoordinateHelper
    {
        /// <summary>The top-left corner of a cell on the image.</summary>
        public static Point DataToCanvasCoordinates(Point data, double canvasWidth, double canvasHeight, int dataWidth, int dataHeight)
        {
            return new Point(DataToCanvas(data.X, canvasWidth, dataWidth), DataToCanvas(data.Y, canvasHeight, dataHeight));
        }

        /// <summary>The cell under a point, kept within the grid.</summary>
        public static Point CanvasToDataCoordinates(Point canvas, double canvasWidth, double canvasHeight, int dataWidth, int dataHeight)
        {
            return new Point(CanvasToData(canvas.X, canvasWidth, dataWidth), CanvasToData(canvas.Y, canvasHeight, dataHeight));
        }

        public static double DataToCanvas(double cell, double canvasSize, int cells)
        {
            return cell * canvasSize / cells;
        }

        public static double CanvasToData(double position, double canvasSize, int cells)
        {
            return Math.Clamp(Math.Floor(position * cells / canvasSize), 0, cells - 1);
        }
    }
}
