/*
 * Saves a rendered bitmap as a PNG, JPEG or BMP file whose path comes from the caller or from the
 * injected save dialog. The format follows the file extension, and the results match the CSV
 * exports: false for a null image or a cancelled dialog, true after saving, exceptions passed on.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace HeatMapViewer.Services
{
    public class ImageExportService
    {
        private readonly IFileDialogService _fileDialogService;

        public ImageExportService(IFileDialogService fileDialogService)
        {
            _fileDialogService = fileDialogService ?? throw new ArgumentNullException(nameof(fileDialogService));
        }

        public async Task<bool> ExportImageAsync(BitmapSource image, string defaultFileName, string? filePath = null)
        {
            if (image == null) return false;

            try
            {
                // Show dialog if path wasn't provided
                if (string.IsNullOrEmpty(filePath))
                {
                    // Use shared dialog service
                    filePath = await _fileDialogService.ShowSaveFileDialogAsync(
                        "Save Heat Map Image",
                        defaultFileName,
                        "PNG Files (*.png)|*.png|JPEG Files (*.jpg;*.jpeg)|*.jpg;*.jpeg|BMP Files (*.bmp)|*.bmp|All Files (*.*)|*.*",
                        "png");

                    if (string.IsNullOrEmpty(filePath))
                        return false; // User canceled
                }

                // Determine format based on extension
                BitmapEncoder encoder;
                // ToLower makes the match case-insensitive, so photo.JPG uses the JPEG encoder;
                // any other or missing extension falls to PNG while the file keeps the name as
                // given.
                string extension = Path.GetExtension(filePath).ToLower();

                switch (extension)
                {
                    case ".jpg":
                    case ".jpeg":
                        encoder = new JpegBitmapEncoder();
                        break;
                    case ".bmp":
                        encoder = new BmpBitmapEncoder();
                        break;
                    case ".png":
                    default:
                        encoder = new PngBitmapEncoder();
                        break;
                }

                // Save the image
                using var fileStream = new FileStream(filePath, FileMode.Create);
                // FileMode.Create replaces an existing file; the stream is disposed when the
                // method returns, after Save has written the single frame.
                encoder.Frames.Add(BitmapFrame.Create(image));
                encoder.Save(fileStream);

                return true;
            }
            catch (Exception)
            {
                // The caller reports a failed save; false is left for a cancel.
                throw;
            }
        }
    }
}
