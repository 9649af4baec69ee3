/*
 * One thermal image of 160 × 120 cells, read from a CSV file of 120 non-empty lines (y = 0 at the
 * top) with 160 comma-separated temperatures in °C each (x = 0 to 159, '.' as the decimal point).
 * The heat map image is built each time HeatMapImage is read, on a blue → cyan → green → yellow →
 * red scale between the file's lowest and highest temperature, so loading and GetTemperature need
 * no WPF and a new Brightness shows on the next read.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace HeatMapViewer.Models
{
    public class TemperatureData
    {
        public const int Width = 160;
        public const int Height = 120;
        private readonly float[,] _temperatures = new float[Width, Height];
        private readonly float _minimum = float.MaxValue;
        private readonly float _maximum = float.MinValue;

        /// <summary>The file's name without its folder and extension.</summary>
        public string FileName { get; }

        /// <summary>Each colour channel is multiplied by Brightness / 30, so 30 gives the plain scale.</summary>
        public int Brightness { get; set; } = 30;

        public TemperatureData(string filePath)
        {
            FileName = Path.GetFileNameWithoutExtension(filePath);

            string[] lines = File.ReadAllLines(filePath);
            int y = 0;
            for (int line = 0; line < lines.Length; line++)
            {
                if (string.IsNullOrWhiteSpace(lines[line]))
                    continue;
                if (y == Height)
                    throw new InvalidDataException($"Line {line + 1}: more than {Height} rows");

                string[] values = lines[line].Split(',');
                if (values.Length != Width)
                    throw new InvalidDataException($"Line {line + 1}: {values.Length} values, expected {Width}");

                for (int x = 0; x < Width; x++)
                {
                    if (!float.TryParse(values[x], NumberStyles.Float, CultureInfo.InvariantCulture, out float temperature))
                        throw new InvalidDataException($"Line {line + 1}: '{values[x].Trim()}' is not a number");
                    _temperatures[x, y] = temperature;
                    _minimum = Math.Min(_minimum, temperature);
                    _maximum = Math.Max(_maximum, temperature);
                }
                y++;
            }

            if (y < Height)
                throw new InvalidDataException($"Line {lines.Length}: the file ends after {y} rows, expected {Height}");
        }

        /// <summary>The cell's temperature, or 0 outside the grid.</summary>
        public float GetTemperature(int x, int y)
        {
            if (x < 0 || y < 0 || x >= Width || y >= Height)
                return 0f;
            return _temperatures[x, y];
        }

        /// <summary>The cell's colour on the heat map, brightness applied.</summary>
        public (byte R, byte G, byte B) GetColor(int x, int y)
        {
            float t = _maximum > _minimum ? (GetTemperature(x, y) - _minimum) / (_maximum - _minimum) : 0f;
            float r, g, b;
            if (t < 0.25f) { r = 0; g = t / 0.25f; b = 1; }                 // blue → cyan
            else if (t < 0.5f) { r = 0; g = 1; b = (0.5f - t) / 0.25f; }    // cyan → green
            else if (t < 0.75f) { r = (t - 0.5f) / 0.25f; g = 1; b = 0; }   // green → yellow
            else { r = 1; g = (1f - t) / 0.25f; b = 0; }                    // yellow → red
            return (ApplyBrightness(r), ApplyBrightness(g), ApplyBrightness(b));
        }

        private byte ApplyBrightness(float channel)
        {
            return (byte)Math.Min(255, (int)(channel * 255) * Brightness / 30);
        }

        /// <summary>A new 160 × 120 image of the heat map at the current brightness.</summary>
        public WriteableBitmap HeatMapImage
        {
            get
            {
                var pixels = new byte[Width * Height * 4];
                for (int y = 0; y < Height; y++)
                {
                    for (int x = 0; x < Width; x++)
                    {
                        var (r, g, b) = GetColor(x, y);
                        int i = (y * Width + x) * 4;
                        pixels[i] = b;
                        pixels[i + 1] = g;
                        pixels[i + 2] = r;
                        pixels[i + 3] = 255;
                    }
                }

                var bitmap = new WriteableBitmap(Width, Height, 96, 96, PixelFormats.Bgra32, null);
                bitmap.WritePixels(new Int32Rect(0, 0, Width, Height), pixels, Width * 4, 0);
                return bitmap;
            }
        }
    }
}
