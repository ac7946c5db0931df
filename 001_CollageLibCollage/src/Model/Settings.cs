/*
 * Options read by the layout, watermark, header and preview code; properties hold values as set,
 * with no checks or defaults.
 */
using System.Drawing;

namespace CollageLib.Collage.Model
{
    public class Settings
    {
        public string ImageFolder { get; set; }

        public string OutputFolder { get; set; }

        public string CollageFilename { get; set; }

        /// <summary>
        /// Width at which CalculateCollageWidthAndHeight starts a new row: pixels, or a number of
        /// images when MaxWidthType is "images".
        /// </summary>
        public int MaxWidth { get; set; }

        /// <summary>
        /// Compared with the literal "images"; any other value makes MaxWidth a pixel width.
        /// </summary>
        public string MaxWidthType { get; set; }

        public int ImageSpacing { get; set; }

        public decimal ImageResizing { get; set; }

        public int BorderInPx { get; set; }

        public Color BackgroundColor { get; set; }

        public int HeadlineHeight { get; set; }

        /// <summary>
        /// "notext" skips the watermark PNGs, "filename" uses each image's relative path as text,
        /// and any other value uses WatermarkText.
        /// </summary>
        public string WatermarkSetting { get; set; }

        public string WatermarkText { get; set; }

        public decimal WatermarkFontsize { get; set; }

        public string WatermarkFont { get; set; }

        public decimal WatermarkPosition { get; set; }

        public Color FontColor { get; set; }

        public string OverlayImageFilename { get; set; }

        public int OverlayTransparency { get; set; }

        public int JpegQuality { get; set; }
    }
}
