/*
 * Blends the matching part of one overlay bitmap into each base tile at constant alpha. Per-axis
 * factors from collage size to overlay size map a tile's pixel rectangle onto the overlay. The
 * overlay and its ImageAttributes are shared by every tile that is merged.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace SimSziBuilder.SziWriter
{
    /// <summary>
    /// Blends an overlay image, stretched over the whole collage, into the base tiles.
    /// </summary>
    public class SziOverlay
    {
        private readonly Bitmap _overlay;
        private readonly ImageAttributes _attributes;
        private readonly float _scaleX;
        private readonly float _scaleY;
        private readonly int _tileSize;

        public SziOverlay(Bitmap overlay, int transparency, int width, int height, int tileSize)
        {
            _overlay = overlay;
            _tileSize = tileSize;
            // A 20-pixel-wide overlay over an 890-pixel collage gives 20/890 overlay pixels per
            // collage pixel, so tile column 1 starts at overlay x 256 * 20 / 890, about 5.75.
            _scaleX = (float) overlay.Width / width;
            _scaleY = (float) overlay.Height / height;
            _attributes = new ImageAttributes();
            // Transparency 0 draws the overlay as it is, 100 leaves the tiles unchanged.
            _attributes.SetColorMatrix(new ColorMatrix {Matrix33 = (100 - transparency) / 100f});
            // The overlay's edge pixels are mirrored rather than faded to transparency when the
            // stretched source is interpolated.
            _attributes.SetWrapMode(WrapMode.TileFlipXY);
        }

        /// <summary>
        /// The tile is drawn on in place and the same object is returned. Edge tiles narrower than
        /// the tile size still start at col * tileSize on the overlay.
        /// </summary>
        public Bitmap MergeTileWithOverlay(Bitmap tile, int col, int row)
        {
            using (var g = Graphics.FromImage(tile))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.DrawImage(_overlay, new Rectangle(0, 0, tile.Width, tile.Height),
                    col * _tileSize * _scaleX, row * _tileSize * _scaleY, tile.Width * _scaleX, tile.Height * _scaleY,
                    GraphicsUnit.Pixel, _attributes);
            }
            return tile;
        }
    }
}
