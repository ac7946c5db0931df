/*
 * Draws one text on a solid background into a bitmap of the given size and saves it as a JPEG at
 * the given path, which CollageArchitect then tiles like an image.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace CollageLib.Collage
{
    internal class CollageHeader
    {
        private readonly int _width;
        private readonly int _height;
        private readonly string _text;
        private readonly string _filename;
        private readonly Color _backgroundColor;
        private readonly Color _fontColor;

        public CollageHeader(int width, int height, string text, string filename, Color backgroundColor, Color fontColor)
        {
            _width = width;
            _height = height;
            _text = text;
            _filename = filename;
            _backgroundColor = backgroundColor;
            _fontColor = fontColor;
        }

        public void CreateCollageHeader()
        {
            using (var bmp = new Bitmap(_width, _height))
            {
                // The text box is inset by 10 percent on each side: for 1000x100 it starts at
                // (100,10) and is 800x80.
                var graphicsRectangleF =
                    new RectangleF(Convert.ToInt32(_width*.1m), Convert.ToInt32(_height*.1m),
                        Convert.ToInt32(_width-(_width*0.2m)), Convert.ToInt32(_height-(_height*0.2m)));

                using (var graph = Graphics.FromImage(bmp))
                using (var solidBrush = new SolidBrush(_fontColor))
                using (var font = new Font("Tahoma", Convert.ToInt32(_height*.3)))
                {
                    graph.Clear(_backgroundColor);

                    graph.SmoothingMode = SmoothingMode.AntiAlias;
                    graph.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    graph.PixelOffsetMode = PixelOffsetMode.HighQuality;

                    graph.DrawString(_text, font, solidBrush, graphicsRectangleF);
                    graph.Flush();
                }

                var encoder = System.Drawing.Imaging.Encoder.Quality;

                var encoderParameters = new EncoderParameters(1);
                // JPEG quality 50.
                var encoderParameter = new EncoderParameter(encoder, 50L);
                encoderParameters.Param[0] = encoderParameter;

                bmp.Save(_filename, GetEncoder(ImageFormat.Jpeg), encoderParameters);
            }
        }

        //To simply return ImageCodecInfo object for specifed ImageFormat.
        private ImageCodecInfo GetEncoder(ImageFormat format)
        {
            // Returns the first installed encoder whose format id matches, or null when none does.
            var codecs = ImageCodecInfo.GetImageEncoders();
            foreach (var codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }

            return null;
        }
    }
}
