namespace SimSziBuilder.Models
{
    /// <summary>
    /// A piece of an image for one tile: the image is scaled by ImageResize, then the rectangle
    /// (OffsetSourceX, OffsetSourceY, CropWidth, CropHeight) of it is drawn at (OffsetTargetX,
    /// OffsetTargetY). PngFilename, when set, is read instead of Filename.
    /// </summary>
    public class SourceImage
    {
        public string Filename { get; set; }
        public string PngFilename { get; set; }
        public string ImageType { get; set; }
        public int ImageWidth { get; set; }
        public int ImageHeight { get; set; }
        public int OffsetSourceX { get; set; }
        public int OffsetSourceY { get; set; }
        public int OffsetTargetX { get; set; }
        public int OffsetTargetY { get; set; }
        public int CropWidth { get; set; }
        public int CropHeight { get; set; }
        public decimal ImageResize { get; set; }
    }
}
