/*
 * Builds TemperatureData from CSV files written by TestData and checks loading, the line numbers
 * in load errors, and the colour scale with its brightness factor.
 */
using System.IO;
using HeatMapViewer.Models;
using Xunit;

namespace HeatMapViewer.Tests
{
    public class TemperatureDataTests
    {
        [Fact]
        public void LoadsNameAndCells_AndReadsZeroOutsideTheGrid()
        {
            // Each cell is x + 160·y + 0.25, exact in a float, so (159, 119) is 159 + 19040 + 0.25
            // = 19199.25.
            var data = new TemperatureData(TestData.WriteFile("frame_01", (x, y) => x + 160 * y + 0.25f));

            Assert.Equal("frame_01", data.FileName);
            Assert.Equal(0.25f, data.GetTemperature(0, 0));
            Assert.Equal(159.25f, data.GetTemperature(159, 0));
            Assert.Equal(19199.25f, data.GetTemperature(159, 119));
            Assert.Equal(9680.25f, data.GetTemperature(80, 60));
            Assert.Equal(0f, data.GetTemperature(160, 0));
            Assert.Equal(0f, data.GetTemperature(0, -1));
        }

        [Fact]
        public void ShortRowMissingRowOrTextThrowsNamingTheLine()
        {
            // 159 values on the first line fail there.
            var shortRow = Assert.Throws<InvalidDataException>(() => new TemperatureData(TestData.WriteFile("short", TestData.Ramp, columns: 159)));
            Assert.Contains("Line 1", shortRow.Message);

            string path = TestData.WriteFile("bad", TestData.Ramp);
            string[] lines = File.ReadAllLines(path);
            // Keeping 119 lines ends the file early, reported at the last line read, 119.
            File.WriteAllLines(path, lines[..119]);
            Assert.Contains("Line 119", Assert.Throws<InvalidDataException>(() => new TemperatureData(path)).Message);

            // The range above copied the array, so lines still has 120 rows and only row 2's "hot"
            // is wrong.
            lines[1] = "hot" + lines[1][lines[1].IndexOf(',')..];
            File.WriteAllLines(path, lines);
            Assert.Contains("Line 2", Assert.Throws<InvalidDataException>(() => new TemperatureData(path)).Message);
        }

        [Fact]
        public void ColourRuns_FromBlueAtTheColdestToRedAtTheHottest_ScaledByBrightness()
        {
            var data = new TemperatureData(TestData.WriteFile("ramp", TestData.Ramp));

            Assert.Equal(((byte)0, (byte)0, (byte)255), data.GetColor(0, 0));
            Assert.Equal(((byte)255, (byte)0, (byte)0), data.GetColor(159, 119));

            // Cell (16, 12) is 1936 of 19199, t about 0.1, so G is (int)(0.403 · 255) = 102;
            // staying at most 127 keeps the doubled value under the 255 cap.
            byte green = data.GetColor(16, 12).G;
            Assert.InRange(green, 1, 127);
            data.Brightness = 60;
            Assert.Equal(2 * green, data.GetColor(16, 12).G);
        }
    }
}
