using HeatMapViewer.Helpers;
using Xunit;

namespace HeatMapViewer.Tests
{
    public class CoordinateHelperTests
    {
        // System.Windows.Point lives in WPF's WindowsBase, which a test here cannot load, so the
        // per-axis conversions that the Point methods are made of are checked directly.
        [Fact]
        public void CellSurvivesTheRoundTripAtZoom4_AndPositionsPastTheEdgeGiveTheEdgeCell()
        {
            double left = CoordinateHelper.DataToCanvas(37, 640, 160);
            Assert.Equal(148, left);
            Assert.Equal(37, CoordinateHelper.CanvasToData(left + 2, 640, 160));
            Assert.Equal(81, CoordinateHelper.CanvasToData(CoordinateHelper.DataToCanvas(81, 480, 120), 480, 120));

            Assert.Equal(159, CoordinateHelper.CanvasToData(700, 640, 160));
            Assert.Equal(0, CoordinateHelper.CanvasToData(-5, 480, 120));
        }
    }
}
