/*
 * Holds details of an available release; UpdateAvailable compares versions component by component,
 * so 1.10 counts as newer than 1.9.
 */
using System;

namespace HeatMapViewer.Services
{
    public class UpdateInfo
    {
        public Version? CurrentVersion { get; set; }
        public Version? NewVersion { get; set; }
        public string? DownloadUrl { get; set; }
        public string? ReleaseNotes { get; set; }
        public DateTime ReleaseDate { get; set; }
        public bool UpdateAvailable => NewVersion > CurrentVersion;
    }
}
