/*
 * Drives MainViewModel through its commands and properties with TestData's two files, a ramp of x
 * + 160·y and a flat 20, so each expected statistic can be worked out by hand from the cell
 * ranges. Corners are accepted in either order and stored with start ≤ end, and each selection or
 * region gives one statistics row per file, in load order.
 */
using System.Linq;
using HeatMapViewer.Models;
using HeatMapViewer.ViewModels;
using Xunit;

namespace HeatMapViewer.Tests
{
    public class MainViewModelTests
    {
        /// <summary>
        /// Orders the tuple as average, minimum, maximum so whole rows compare by value in one
        /// Assert.Equal.
        /// </summary>
        private static (string, float, float, float) Row(TemperatureStatistic stat) =>
            (stat.FileName, stat.AverageTemperature, stat.MinimumTemperature, stat.MaximumTemperature);

        [Fact]
        public void HoverReadsEveryFileAtTheCell_AndNothingOutsideTheGrid()
        {
            var viewModel = TestData.ViewModelWithFiles();

            // Cell (3, 2) on the ramp is 3 + 160·2 = 323.
            viewModel.SelectCoordinateCommand.Execute(new[] { 3, 2 });
            Assert.Equal(new[] { ("ramp", 323f), ("flat", 20f) },
                viewModel.SelectedCoordinateValues.Select(p => (p.FileName, p.Temperature)));

            // x = 160 is one past the last column, so no file gives a value.
            viewModel.SelectCoordinateCommand.Execute(new[] { 160, 2 });
            Assert.Empty(viewModel.SelectedCoordinateValues);
        }

        [Fact]
        public void SelectionDraggedUpAndLeftGivesEachFilesStatistics()
        {
            var viewModel = TestData.ViewModelWithFiles();
            // Dragged from (9, 4) to (2, 1), yet the statistics cover x 2..9 and y 1..4.
            TestData.Drag(viewModel, 9, 4, 2, 1);

            // Minimum is 2 + 160 = 162 at (2, 1) and maximum 9 + 640 = 649 at (9, 4).
            viewModel.CalculateSelectionStatistics();

            // x 2..9 and y 1..4: the ramp's average is 5.5 + 160 * 2.5.
            Assert.Equal(new[] { ("ramp", 405.5f, 162f, 649f), ("flat", 20f, 20f, 20f) },
                viewModel.RegionStatistics.Select(Row));
            Assert.Equal(405.5f, viewModel.SelectionAvgTemp);
            Assert.Equal(649f, viewModel.SelectionMaxTemp);
        }

        [Fact]
        public void AddRegionNeedsASelection_ThenNamesAndColoursEachRegionWithItsStatistics()
        {
            var viewModel = TestData.ViewModelWithFiles();
            // Add Region stays disabled until there is a selection.
            Assert.False(viewModel.AddRegionCommand.CanExecute(null));

            var first = TestData.AddRegion(viewModel, 0, 0, 1, 1);
            // Given reversed corners, the second region is stored as (10, 10)-(12, 11); names
            // count up and colours go red, then green.
            var second = TestData.AddRegion(viewModel, 12, 11, 10, 10);

            Assert.Equal(new[] { first, second }, viewModel.SelectedRegions);
            Assert.Equal(("Region 1", "#40FF0000"), (first.Name, first.Color));
            Assert.Equal(("Region 2", "#4000FF00"), (second.Name, second.Color));
            Assert.Equal((10, 10, 12, 11), (second.StartX, second.StartY, second.EndX, second.EndY));
            Assert.Equal(new[] { ("ramp", 1691f, 1610f, 1772f), ("flat", 20f, 20f, 20f) }, second.Statistics.Select(Row));
            Assert.Equal(new[] { "Region 1", "Region 1", "Region 2", "Region 2" },
                viewModel.RegionStatistics.Select(s => s.Region));
        }

        [Fact]
        public void MoveShiftsTheRegionByTheStep_UpTowardRowZero_AndRenewsItsStatistics()
        {
            var viewModel = TestData.ViewModelWithFiles();
            var other = TestData.AddRegion(viewModel, 0, 0, 1, 1);
            var region = TestData.AddRegion(viewModel, 10, 10, 12, 11);
            // Each move shifts both corners by five cells, keeping the size.
            viewModel.MoveStepSize = 5;

            viewModel.MoveRegionCommand.Execute("Right");
            Assert.Equal((15, 17), (region.StartX, region.EndX));
            // x 15..17 and y 10..11 average 16 + 160·10.5 = 1696.
            Assert.Equal(1696f, region.Statistics[0].AverageTemperature);

            viewModel.MoveRegionCommand.Execute("Up");
            Assert.Equal((5, 6), (region.StartY, region.EndY));
            // Up lowers y: rows 5..6 average 16 + 160·5.5 = 896.
            Assert.Equal(896f, region.Statistics[0].AverageTemperature);

            viewModel.MoveRegionCommand.Execute("Left");
            viewModel.MoveRegionCommand.Execute("Down");
            viewModel.MoveRegionCommand.Execute("Down");
            // Left once and Down twice give x 10..12 and y 15..16, averaging 11 + 160·15.5 = 2491.
            Assert.Equal((10, 15, 12, 16), (region.StartX, region.StartY, region.EndX, region.EndY));
            Assert.Equal(2491f, region.Statistics[0].AverageTemperature);
            // TemperatureStatistic keeps reference equality, so this passes only if
            // RegionStatistics holds the very objects of each region's Statistics, other region
            // first.
            Assert.Equal(other.Statistics.Concat(region.Statistics), viewModel.RegionStatistics);
        }

        [Fact]
        public void ResizeMovesTheEndCorner_RenewsStatistics_AndAsksForARedraw()
        {
            var viewModel = TestData.ViewModelWithFiles();
            var region = TestData.AddRegion(viewModel, 10, 10, 12, 11);
            int redraws = 0;
            viewModel.RegionChanged += (s, e) => redraws++;

            viewModel.RegionWidthUpCommand.Execute(null);
            viewModel.RegionHeightDownCommand.Execute(null);
            Assert.Equal((13, 10), (region.EndX, region.EndY));
            // Width up gives x 10..13 and height down leaves row 10 only, averaging 11.5 + 1600 =
            // 1611.5.
            Assert.Equal(1611.5f, region.Statistics[0].AverageTemperature);
            // Height down is disabled once the region is one row high.
            Assert.False(viewModel.RegionHeightDownCommand.CanExecute(null));

            redraws = 0;
            // Setting the width applies at once: 6 cells from x = 10 end at 15, averaging 12.5 +
            // 1600 = 1612.5, with one RegionChanged.
            viewModel.RegionWidth = 6;
            Assert.Equal(15, region.EndX);
            Assert.Equal(1612.5f, region.Statistics[0].AverageTemperature);
            Assert.Equal(1, redraws);

            viewModel.SelectedRegion = null;
            viewModel.SelectedRegion = region;
            var before = region.Statistics[0];
            // With the region selected anew and its size unchanged, applying keeps the corners but
            // still builds new statistics and raises RegionChanged again.
            viewModel.ApplyRegionSizeCommand.Execute(null);
            Assert.Equal((15, 10), (region.EndX, region.EndY));
            Assert.NotSame(before, region.Statistics[0]);
            Assert.Equal(2, redraws);

            viewModel.RegionWidth = 4;
            viewModel.ApplyRegionSizeCommand.Execute(null);
            // A width of 4 ends at 10 + 4 − 1 = 13; the status reports width × height.
            Assert.Equal(13, region.EndX);
            Assert.Equal("Updated region size to 4x1", viewModel.StatusText);
        }

        [Fact]
        public void DeleteRemovesTheRegionAndItsRows_AndSelectsTheNextRegion()
        {
            var viewModel = TestData.ViewModelWithFiles();
            var first = TestData.AddRegion(viewModel, 0, 0, 1, 1);
            var second = TestData.AddRegion(viewModel, 10, 10, 12, 11);
            viewModel.SelectedRegion = first;

            // Deleting the selected region removes its two rows and moves the selection to the
            // region left.
            viewModel.DeleteRegionCommand.Execute(null);

            Assert.Equal(new[] { second }, viewModel.SelectedRegions);
            Assert.Same(second, viewModel.SelectedRegion);
            Assert.All(viewModel.RegionStatistics, s => Assert.Equal("Region 2", s.Region));
            Assert.Equal(2, viewModel.RegionStatistics.Count);
        }

        [Fact]
        public void ClearSelectionDropsTheSelectionAndItsStatistics_AndAsksForARedraw()
        {
            var viewModel = TestData.ViewModelWithFiles();
            TestData.Drag(viewModel, 2, 3, 4, 5);
            viewModel.CalculateSelectionStatistics();
            int redraws = 0;
            viewModel.RegionChanged += (s, e) => redraws++;

            // Clearing zeroes all four corners, empties the statistics, raises RegionChanged once
            // and disables itself.
            viewModel.ClearSelectionCommand.Execute(null);

            Assert.False(viewModel.HasSelection);
            Assert.Equal((0, 0, 0, 0), (viewModel.SelectionStartX, viewModel.SelectionStartY, viewModel.SelectionEndX, viewModel.SelectionEndY));
            Assert.Empty(viewModel.RegionStatistics);
            Assert.Equal(1, redraws);
            Assert.False(viewModel.ClearSelectionCommand.CanExecute(null));
        }

        [Fact]
        public void ZoomResetPutsTheZoomBackTo4()
        {
            var viewModel = new MainViewModel { Zoom = 7.5 };

            viewModel.ZoomResetCommand.Execute(null);

            Assert.Equal(4, viewModel.Zoom);
        }
    }
}
