using SimSziBuilder.Models;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace SimSziBuilder.SziWriter
{
    /// <summary>
    /// Builds, loads and encodes tile bitmaps. Images are read through the file cache into memory
    /// and disposed after use, so no file stays locked.
    /// </summary>
    public static class ImageHelper
    {
        public static Bitmap CreateBlankTile(int width, int height, int tileSize, Color bgColor, Bitmap blankTile = null)
        {
            // A blank of tile size handed in is cut down instead of being filled anew.
            if (blankTile != null && width <= tileSize && height <= tileSize)
                return blankTile.Clone(new Rectangle(0, 0, width, height), blankTile.PixelFormat);

            var bitmap = new Bitmap(width, height);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(bgColor);
            }
            return bitmap;
        }

        public static MemoryStream SaveJpegToMem(Bitmap bitmap, int quality)
        {
            var codec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
            var stream = new MemoryStream();
            using (var parameters = new EncoderParameters(1))
            {
                parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long) quality);
                bitmap.Save(stream, codec, parameters);
            }
            return stream;
        }

        public static Bitmap GetBitmapFromJpegOrPng(SourceImage image, FileCache fileCache)
        {
            using (var stream = fileCache.GetFile(string.IsNullOrEmpty(image.PngFilename) ? image.Filename : image.PngFilename))
            using (var loaded = Image.FromStream(stream))
            {
                return new Bitmap(loaded);
            }
        }

        /// <summary>
        /// Draws each piece in list order on a blank tile: the image scaled by ImageResize, of
        /// which the crop rectangle, clipped to the scaled image, goes to the target offset.
        /// </summary>
        public static Bitmap BuildTileFromImages(List<SourceImage> images, int width, int height, FileCache fileCache,
            int tileSize, Bitmap blankTile, Color bgColor)
        {
            var tile = CreateBlankTile(width, height, tileSize, bgColor, blankTile);
            using (var g = Graphics.FromImage(tile))
            using (var attributes = new ImageAttributes())
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                // Scaled edges repeat their own pixels instead of fading into transparency.
                attributes.SetWrapMode(WrapMode.TileFlipXY);
                foreach (var image in images)
                {
                    using (var bitmap = GetBitmapFromJpegOrPng(image, fileCache))
                    {
                        var source = Rectangle.Intersect(
                            new Rectangle(image.OffsetSourceX, image.OffsetSourceY, image.CropWidth, image.CropHeight),
                            new Rectangle(0, 0, (int) Math.Ceiling(bitmap.Width * image.ImageResize),
                                (int) Math.Ceiling(bitmap.Height * image.ImageResize)));
                        if (source.Width <= 0 || source.Height <= 0)
                            continue;

                        var resize = (float) image.ImageResize;
                        g.DrawImage(bitmap, new Rectangle(image.OffsetTargetX, image.OffsetTargetY, source.Width, source.Height),
                            source.X / resize, source.Y / resize, source.Width / resize, source.Height / resize,
                            GraphicsUnit.Pixel, attributes);
                    }
                }
            }
            return tile;
        }
    }
}
