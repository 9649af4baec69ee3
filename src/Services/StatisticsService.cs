/*
 * Reads temperatures from every loaded data set: either each set's value at one cell, or each
 * set's average, minimum and maximum over a rectangle. Both walk the data sets in collection order
 * and key or label results by FileName.
 */
using HeatMapViewer.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace HeatMapViewer.Services
{
    public class StatisticsService
    {
        public Dictionary<string, float> GetTemperaturesAtCoordinate(ObservableCollection<TemperatureData> dataSets, int x, int y)
        {
            var result = new Dictionary<string, float>();

            // Out-of-range coordinates return an empty dictionary without reading any data set;
            // sets sharing a FileName overwrite one another, and the last one wins.
            if (x < 0 || y < 0 || x >= TemperatureData.Width || y >= TemperatureData.Height)
                return result;

            foreach (var dataSet in dataSets)
            {
                result[dataSet.FileName] = dataSet.GetTemperature(x, y);
            }

            return result;
        }

        public List<TemperatureStatistic> CalculateRegionStatistics(ObservableCollection<TemperatureData> dataSets,
            int startX, int startY, int endX, int endY)
        {
            var stats = new List<TemperatureStatistic>();

            // Ensure proper order of coordinates
            int minX = Math.Min(startX, endX);
            int maxX = Math.Max(startX, endX);
            int minY = Math.Min(startY, endY);
            int maxY = Math.Max(startY, endY);

            // Bounds are inclusive, e.g. corners (4,5) and (2,3) normalize to x 2..4 and y 3..5, a
            // 3 by 3 block of 9 cells whose sum is divided by 9.
            int width = maxX - minX + 1;
            int height = maxY - minY + 1;
            int totalPixels = width * height;

            foreach (var dataSet in dataSets)
            {
                float sum = 0f;
                // Starting at the opposite extremes lets the first cell replace both max and min.
                float max = float.MinValue;
                float min = float.MaxValue;

                // Calculate statistics across the region
                for (int y = minY; y <= maxY; y++)
                {
                    for (int x = minX; x <= maxX; x++)
                    {
                        float temp = dataSet.GetTemperature(x, y);
                        sum += temp;
                        max = Math.Max(max, temp);
                        min = Math.Min(min, temp);
                    }
                }

                float avg = totalPixels > 0 ? sum / totalPixels : 0f;

                // Add statistics to list
                stats.Add(new TemperatureStatistic
                {
                    FileName = dataSet.FileName,
                    AverageTemperature = avg,
                    MaximumTemperature = max,
                    MinimumTemperature = min
                });
            }

            return stats;
        }
    }
}
