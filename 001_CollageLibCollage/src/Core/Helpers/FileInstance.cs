using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using CollageLib.Collage.Model;

namespace CollageLib.Core.Helpers
{
    public static class FileInstance
    {
        /// <summary>
        /// Stamps the watermark text on a photo and encodes the result as PNG.
        /// </summary>
        public static class CreateImageOverlays
        {
            /// <summary>
            /// Draws the text centred across a copy of the image, its middle at WatermarkPosition
            /// percent of the image's height.
            /// </summary>
            public static Bitmap CreateOverlayForSingleFileFromPng(Bitmap image, string text, Settings settings)
            {
                // A copy, because indexed images (grey JPEGs) cannot be drawn on.
                var bitmap = new Bitmap(image);
                using (var g = Graphics.FromImage(bitmap))
                using (var font = new Font(settings.WatermarkFont, (float) settings.WatermarkFontsize))
                using (var brush = new SolidBrush(settings.FontColor))
                using (var format = new StringFormat {Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center})
                {
                    g.DrawString(text, font, brush, bitmap.Width / 2f,
                        bitmap.Height * (float) settings.WatermarkPosition / 100f, format);
                }
                return bitmap;
            }

            public static byte[] ConvertBitmapToPng(Bitmap image)
            {
                using (var stream = new MemoryStream())
                {
                    image.Save(stream, ImageFormat.Png);
                    return stream.ToArray();
                }
            }
        }
    }
}
