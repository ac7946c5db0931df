/*
 * Static System.Drawing helpers that scale a whole image by a decimal factor, draw one rectangle
 * of an image into a rectangle of another, and encode a bitmap as JPEG by handing it to the SZI
 * writer's ImageHelper. Each Graphics object is disposed after drawing, and returned bitmaps and
 * streams belong to the caller.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using SimSziBuilder.SziWriter;

namespace CollageLib.Core.Helpers
{
    public static class ImageMethods
    {
        public static Bitmap ResizeImage(Image image, decimal factor)
        {
            // Both sides are rounded up, so factor 0.5 on a 291x201 image gives 146x101, and a
            // positive factor never yields a zero side.
            var resized = new Bitmap((int) Math.Ceiling(image.Width * factor), (int) Math.Ceiling(image.Height * factor));
            using (var g = Graphics.FromImage(resized))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(image, 0, 0, resized.Width, resized.Height);
            }
            return resized;
        }

        /// <summary>
        /// The destination is only drawn on, never replaced. When the two regions differ in size,
        /// the source region is stretched to fill the destination region.
        /// </summary>
        public static void CopyRegionIntoImage(Image source, Rectangle sourceRegion, ref Bitmap destination,
            Rectangle destinationRegion)
        {
            using (var g = Graphics.FromImage(destination))
            {
                g.DrawImage(source, destinationRegion, sourceRegion, GraphicsUnit.Pixel);
            }
        }

        /// <summary>
        /// The returned stream holds the encoded bytes, with its position after them.
        /// </summary>
        public static MemoryStream SaveJpegToMem(Bitmap bitmap, int quality)
        {
            return ImageHelper.SaveJpegToMem(bitmap, quality);
        }
    }
}
