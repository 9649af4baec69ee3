namespace HeatMapViewer.Models
{
    /// <summary>Created by MainViewModel; holds nothing yet.</summary>
    public class HeatMapModel
    {
    }
}
