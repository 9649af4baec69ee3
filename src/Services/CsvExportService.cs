/*
 * Turns selection regions into CSV text and saves it. Each public export builds the whole text in
 * memory with one of three generators, then writes it to the given path or to one picked through
 * the injected save dialog. The three layouts are one region's statistics per file, one region's
 * raw temperature grid for a single data set, and a pivot of every region's statistics per file.
 * Each export returns false for missing input or a cancelled dialog and true after writing, and
 * lets write errors propagate. The text is generated before the dialog opens, so it reflects the
 * region as it was when the export was called.
 */
using HeatMapViewer.ViewModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace HeatMapViewer.Services
{
    public class CsvExportService
    {
        private readonly IFileDialogService _fileDialogService;

        public CsvExportService(IFileDialogService fileDialogService)
        {
            // Rejecting null here means the exports can call the dialog without checking for it.
            _fileDialogService = fileDialogService ?? throw new ArgumentNullException(nameof(fileDialogService));
        }

        /// <summary>
        /// Spaces in the region name become underscores in the suggested file name, so "Region 3"
        /// is suggested as Region_3_ followed by the local date and time as yyyyMMdd_HHmmss.
        /// </summary>
        public async Task<bool> ExportRegionStatisticsAsync(SelectionRegion region, string? filePath = null)
        {
            if (region == null)
                return false;

            try
            {
                var csvContent = GenerateRegionStatisticsCsv(region);

                // A supplied filePath skips the dialog and is written directly, replacing any
                // existing file at that path.
                if (string.IsNullOrEmpty(filePath))
                {
                    // Create default filename based on region name
                    var defaultFileName = $"{region.Name.Replace(" ", "_")}_{DateTime.Now:yyyyMMdd_HHmmss}.csv";

                    // Use shared dialog service
                    filePath = await _fileDialogService.ShowSaveFileDialogAsync(
                        "Save Region Statistics",
                        defaultFileName,
                        "CSV Files (*.csv)|*.csv|All Files (*.*)|*.*",
                        "csv");

                    // A null or empty answer from the dialog means cancel: false is returned and
                    // nothing is written.
                    if (string.IsNullOrEmpty(filePath))
                        return false;
                }

                // WriteAllTextAsync creates the file or overwrites it completely, encoding the
                // text as UTF-8.
                await File.WriteAllTextAsync(filePath, csvContent);
                return true;
            }
            catch (Exception)
            {
                // The caller reports a failed save; false is left for a cancel.
                throw;
            }
        }

        /// <summary>
        /// Both the region and the data set are required, and the suggested name also embeds the
        /// data set's FileName.
        /// </summary>
        public async Task<bool> ExportRegionRawDataAsync(SelectionRegion region, HeatMapViewer.Models.TemperatureData temperatureData, string? filePath = null)
        {
            if (region == null || temperatureData == null)
                return false;

            try
            {
                var csvContent = GenerateRegionRawDataCsv(region, temperatureData);

                if (string.IsNullOrEmpty(filePath))
                {
                    // Create default filename based on region name and file
                    var defaultFileName = $"{region.Name.Replace(" ", "_")}_{temperatureData.FileName}_{DateTime.Now:yyyyMMdd_HHmmss}.csv";

                    // Use shared dialog service
                    filePath = await _fileDialogService.ShowSaveFileDialogAsync(
                        "Save Region Raw Data",
                        defaultFileName,
                        "CSV Files (*.csv)|*.csv|All Files (*.*)|*.*",
                        "csv");

                    if (string.IsNullOrEmpty(filePath))
                        return false;
                }

                await File.WriteAllTextAsync(filePath, csvContent);
                return true;
            }
            catch (Exception)
            {
                // The caller reports a failed save; false is left for a cancel.
                throw;
            }
        }

        /// <summary>
        /// An empty sequence returns false just as null does, before any CSV is built or dialog
        /// shown.
        /// </summary>
        public async Task<bool> ExportAllRegionsAsync(IEnumerable<SelectionRegion> regions, string? filePath = null)
        {
            if (regions == null || !regions.Any())
                return false;

            try
            {
                var csvContent = GenerateAllRegionsStatisticsCsv(regions);

                if (string.IsNullOrEmpty(filePath))
                {
                    // Create default filename
                    var defaultFileName = $"AllRegions_{DateTime.Now:yyyyMMdd_HHmmss}.csv";

                    // Use shared dialog service
                    filePath = await _fileDialogService.ShowSaveFileDialogAsync(
                        "Save All Regions Data",
                        defaultFileName,
                        "CSV Files (*.csv)|*.csv|All Files (*.*)|*.*",
                        "csv");

                    if (string.IsNullOrEmpty(filePath))
                        return false;
                }

                await File.WriteAllTextAsync(filePath, csvContent);
                return true;
            }
            catch (Exception)
            {
                // The caller reports a failed save; false is left for a cancel.
                throw;
            }
        }

        // Helper methods for CSV generation
        private string GenerateRegionStatisticsCsv(SelectionRegion region)
        {
            // One header row is followed by one row per entry in region.Statistics, in that
            // collection's order; a region with no statistics yields a header-only file.
            var sb = new StringBuilder();

            // Only one set of headers
            sb.AppendLine("Region,File,AverageTemp,MaxTemp,MinTemp");

            // Add data rows
            foreach (var stat in region.Statistics)
            {
                // InvariantCulture keeps '.' as the decimal separator so numbers never add extra
                // commas under other locales; F2 rounds to two places, e.g. 21.456 becomes 21.46.
                // Columns here run Average, Max, Min.
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2:F2},{3:F2},{4:F2}",
                    region.Name, stat.FileName, stat.AverageTemperature, stat.MaximumTemperature, stat.MinimumTemperature));
            }

            return sb.ToString();
        }

        private string GenerateRegionRawDataCsv(SelectionRegion region, HeatMapViewer.Models.TemperatureData temperatureData)
        {
            // The layout is four metadata lines starting with //, a blank line, then a matrix
            // whose header lists X values and whose rows start with their Y value.
            var sb = new StringBuilder();

            // Add metadata as comments
            sb.AppendLine($"// Region: {region.Name}");
            sb.AppendLine($"// File: {temperatureData.FileName}");
            // Semicolons separate each coordinate pair so the comma-delimited reader does not
            // split it.
            sb.AppendLine($"// Coordinates: ({region.StartX};{region.StartY}) to ({region.EndX};{region.EndY})");
            sb.AppendLine($"// Data exported on: {DateTime.Now}");
            sb.AppendLine();

            // Add column headers
            sb.Append("Y\\X");
            // Both loops are inclusive and count upward from Start to End, e.g. StartX 10 and EndX
            // 12 give the header Y\X,10,11,12; regions from RegionService.CreateRegion already
            // have Start not above End.
            for (int x = region.StartX; x <= region.EndX; x++)
            {
                sb.Append($",{x}");
            }
            sb.AppendLine();

            // Add data rows
            for (int y = region.StartY; y <= region.EndY; y++)
            {
                sb.Append(y);
                for (int x = region.StartX; x <= region.EndX; x++)
                {
                    // GetTemperature takes x before y; every row carries EndX - StartX + 1 values
                    // after its Y label.
                    var temp = temperatureData.GetTemperature(x, y);
                    sb.Append($",{temp.ToString("F2", CultureInfo.InvariantCulture)}");
                }
                sb.AppendLine();
            }

            return sb.ToString();
        }

        /// <summary>
        /// Pivots the statistics so each row is one data file and each region contributes three
        /// adjacent columns.
        /// </summary>
        private string GenerateAllRegionsStatisticsCsv(IEnumerable<SelectionRegion> regions)
        {
            if (regions == null || !regions.Any())
                return string.Empty;

            var sb = new StringBuilder();

            // Get all unique files across all regions
            var allFiles = new HashSet<string>();
            // The HashSet merges file names across regions, so a file measured by several regions
            // still gets a single row.
            foreach (var region in regions)
            {
                foreach (var stat in region.Statistics)
                {
                    allFiles.Add(stat.FileName);
                }
            }

            // Sort regions by name for consistent layout
            var sortedRegions = regions.OrderBy(r => r.Name).ToList();
            // Both orders use plain string comparison, so "Region 10" sorts before "Region 2".
            var sortedFiles = allFiles.OrderBy(f => f).ToList();

            // Build header row - First column contains 'File', then each region contributes 3 columns
            sb.Append("File");
            foreach (var region in sortedRegions)
            {
                // The per-region column order is Avg, Min, Max, which differs from the
                // single-region layout.
                sb.Append($",{region.Name}_Avg,{region.Name}_Min,{region.Name}_Max");
            }
            sb.AppendLine();

            // Build coordinates row - shows all region coordinates 
            sb.Append("Coordinates");
            foreach (var region in sortedRegions)
            {
                // The coordinates sit in the first of the region's three columns and two empty
                // cells pad the rest, keeping this row aligned with the header.
                sb.Append($",({region.StartX};{region.StartY})-({region.EndX};{region.EndY}),,");
            }
            sb.AppendLine();

            // Add data rows - one for each file, with all region stats
            foreach (var file in sortedFiles)
            {
                sb.Append(file);

                foreach (var region in sortedRegions)
                {
                    // If a region holds more than one statistic for the same file name, only the
                    // first is used.
                    var stat = region.Statistics.FirstOrDefault(s => s.FileName == file);
                    // A region lacking this file still emits three empty cells so later regions
                    // stay under their own headers.
                    if (stat != null)
                    {
                        sb.Append(string.Format(CultureInfo.InvariantCulture, ",{0:F2},{1:F2},{2:F2}",
                            stat.AverageTemperature, stat.MinimumTemperature, stat.MaximumTemperature));
                    }
                    else
                    {
                        sb.Append(",,,"); // Empty cells if stats not available
                    }
                }

                sb.AppendLine();
            }

            return sb.ToString();
        }
    }
}
