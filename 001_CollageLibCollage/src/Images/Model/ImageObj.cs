namespace CollageLib.Images.Model
{
    /// <summary>
    /// A photo of the image folder with its pixel size; PngFilename is set once a watermarked copy
    /// is written.
    /// </summary>
    public class ImageObj
    {
        public string Filename { get; set; }

        public string FilenameWithRelativePath { get; set; }

        public string PngFilename { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }
    }
}
