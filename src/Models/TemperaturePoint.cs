namespace HeatMapViewer.Models
{
    /// <summary>One file's temperature at the selected cell.</summary>
    public class TemperaturePoint
    {
        public string FileName { get; set; } = string.Empty;
        public float Temperature { get; set; }
    }
}
