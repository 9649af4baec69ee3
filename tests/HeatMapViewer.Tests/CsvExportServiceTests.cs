/*
 * Exports one region to a statistics file and a raw-data file, then all regions to one file,
 * reusing one temporary path, and checks the lines against the ramp: cells 10..12 × 10..11 hold
 * 1610..1612 and 1770..1772, so the average is (1611 + 1771) / 2 = 1691.
 */
using System.IO;
using System.Threading.Tasks;
using HeatMapViewer.Services;
using Xunit;

namespace HeatMapViewer.Tests
{
    public class CsvExportServiceTests
    {
        [Fact]
        public async Task StatisticsRawDataAndAllRegionsFilesHoldTheRegionsNumbers()
        {
            var viewModel = TestData.ViewModelWithFiles();
            var region = TestData.AddRegion(viewModel, 10, 10, 12, 11);
            // A given path never opens the save dialog.
            var service = new CsvExportService(new FileDialogService());
            string path = Path.GetTempFileName();

            Assert.True(await service.ExportRegionStatisticsAsync(region, path));
            Assert.Equal(new[]
            {
                "Region,File,AverageTemp,MaxTemp,MinTemp",
                "Region 1,ramp,1691.00,1772.00,1610.00",
                "Region 1,flat,20.00,20.00,20.00",
            }, File.ReadAllLines(path));

            Assert.True(await service.ExportRegionRawDataAsync(region, viewModel.SelectedData, path));
            string[] raw = File.ReadAllLines(path);
            Assert.Equal("// Region: Region 1", raw[0]);
            Assert.Equal("// File: ramp", raw[1]);
            Assert.Equal(new[] { "Y\\X,10,11,12", "10,1610.00,1611.00,1612.00", "11,1770.00,1771.00,1772.00" }, raw[5..]);

            Assert.True(await service.ExportAllRegionsAsync(viewModel.SelectedRegions, path));
            // Unlike the statistics file, columns here run average, minimum, maximum, and flat
            // comes before ramp.
            Assert.Equal(new[]
            {
                "File,Region 1_Avg,Region 1_Min,Region 1_Max",
                "Coordinates,(10;10)-(12;11),,",
                "flat,20.00,20.00,20.00",
                "ramp,1691.00,1610.00,1772.00",
            }, File.ReadAllLines(path));

            // A null region gives false rather than an exception.
            Assert.False(await service.ExportRegionStatisticsAsync(null!, path));
        }
    }
}
