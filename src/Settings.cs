/*
 * Holds user preferences as a lazily loaded shared instance, stored as indented JSON under the
 * local application data folder. The first read of Default calls Load. Load creates the folder if
 * needed and deserializes the file; on any failure it falls back to a fresh instance with the
 * property initializers. Changes stay in memory until Save writes the public properties over the
 * whole file, and save failures are swallowed.
 */
using System;
using System.IO;
using System.Text.Json;

namespace HeatMapViewer
{
    /// <summary>
    /// Application-wide settings that are persisted between sessions.
    /// </summary>
    public class Settings
    {
        private static Settings _default;
        
        /// <summary>
        /// Gets the default settings instance, loading it if necessary.
        /// </summary>
        public static Settings Default
        {
            get
            {
                // Load runs at most once per process; afterwards every caller shares and mutates
                // the same instance.
                if (_default == null)
                {
                    _default = Load();
                }
                return _default;
            }
        }
        
        /// <summary>
        /// Gets or sets the last directory that was opened.
        /// </summary>
        public string LastOpenedDirectory { get; set; } = "";
        
        /// <summary>
        /// Gets or sets the default brightness value.
        /// </summary>
        public int DefaultBrightness { get; set; } = 30;
        
        /// <summary>
        /// Gets or sets whether to remember the last opened folder.
        /// </summary>
        public bool RememberLastFolder { get; set; } = true;
        
        private static string SettingsFilePath
        {
            get
            {
                // Resolves to the user's local application data folder, so the file sits at
                // HeatMapViewer\settings.json inside it.
                string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                string settingsDir = Path.Combine(appDataPath, "HeatMapViewer");
                return Path.Combine(settingsDir, "settings.json");
            }
        }
        
        private static Settings Load()
        {
            try
            {
                string settingsDir = Path.GetDirectoryName(SettingsFilePath);
                if (!Directory.Exists(settingsDir))
                {
                    Directory.CreateDirectory(settingsDir);
                }
                
                if (File.Exists(SettingsFilePath))
                {
                    string json = File.ReadAllText(SettingsFilePath);
                    // Properties missing from the file keep their initializer values, so a file
                    // holding only LastOpenedDirectory still gets DefaultBrightness 30. A file
                    // containing just null deserializes to null and falls through to a new
                    // instance.
                    var settings = JsonSerializer.Deserialize<Settings>(json);
                    if (settings != null)
                    {
                        return settings;
                    }
                }
            }
            catch (Exception)
            {
                // Continue with default settings
            }
            
            // Reached when the file is absent, unreadable or malformed, so callers always get a
            // usable instance.
            return new Settings();
        }
        
        /// <summary>
        /// Saves the current settings to disk.
        /// </summary>
        public void Save()
        {
            try
            {
                string settingsDir = Path.GetDirectoryName(SettingsFilePath);
                if (!Directory.Exists(settingsDir))
                {
                    Directory.CreateDirectory(settingsDir);
                }
                
                // Only instance properties are written; the serializer ignores the static Default,
                // so it never nests inside the file.
                string json = JsonSerializer.Serialize(this, new JsonSerializerOptions
                {
                    WriteIndented = true
                });
                
                File.WriteAllText(SettingsFilePath, json);
            }
            catch (Exception)
            {
                // Continue if settings can't be saved
            }
        }
    }
}
