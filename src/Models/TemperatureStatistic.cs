namespace HeatMapViewer.Models
{
    /// <summary>Average, maximum and minimum temperature of one region in one file.</summary>
    public class TemperatureStatistic
    {
        public string FileName { get; set; } = string.Empty;
        public string? Region { get; set; }
        public float AverageTemperature { get; set; }
        public float MaximumTemperature { get; set; }
        public float MinimumTemperature { get; set; }
    }
}
