/*
 * Runs CollageArchitect and SziBuilder directly on a fixed 890x220 layout, then reads the archive
 * back. The checks cover the .dzi header, an entry set of exactly one tile per column, row and
 * level, edge-tile sizes, colours at the base and a lower level, progress, removal of the
 * temporary folder, and overlay blending.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using CollageLib.Collage;
using CollageLib.Images.Model;
using SimSziBuilder.SziWriter;
using Xunit;

namespace CollageMaker.Tests
{
    public class SziBuilderTests
    {
        /// <summary>
        /// Three 290x200 photos in a row, border 10, no spacing: an 890x220 collage.
        /// </summary>
        private static void Build(Workspace ws, List<int> progress, string overlay = "", int transparency = -1)
        {
            ws.Photos(new Size(290, 200), new Size(290, 200), new Size(290, 200));
            // The image list is built by hand instead of by a folder listing, so these names and
            // sizes must match the files that ws.Photos writes.
            var images = Enumerable.Range(0, 3).Select(i => new ImageObj
            {
                Filename = Path.Combine(ws.Images, "p" + i + ".jpg"), FilenameWithRelativePath = "p" + i + ".jpg",
                Width = 290, Height = 200
            }).ToList();
            // A width limit of 1000 keeps all three photos in one row: 10 + 3 * 290 + 10 = 890.
            var settings = ws.Settings(1000, 10, 0);
            var tilesContent = new CollageArchitect(images, settings).CreateCollage(null);
            new SziBuilder(Path.Combine(ws.Output, "collage.szi"), tilesContent, 256, settings.BackgroundColor, 90,
                overlay, transparency).BuildSzi(progress.Add);
        }

        [Fact]
        public void BuildSzi_WritesEveryLevelOfTheDeepZoomPyramid()
        {
            using (var ws = new Workspace())
            {
                var progress = new List<int>();
                Build(ws, progress);
                var szi = ws.ReadSzi();

                var dzi = Encoding.UTF8.GetString(szi.Entries["collage/collage.dzi"]);
                Assert.Contains("TileSize=\"256\"", dzi);
                Assert.Contains("Overlap=\"0\"", dzi);
                szi.AssertSize(890, 220);

                // ceil(log2(890)) = 10: levels 0 to 10, each half of the one above, rounded up.
                Assert.Equal(10, szi.BaseLevel);
                var expected = new HashSet<string> {"collage/collage.dzi"};
                int width = 890, height = 220;
                // This is the same halving as PyramidLayout: widths 890, 445, 223, 112 down to 1
                // and heights 220, 110, 55, 28 down to 1. Level 10 has four columns, the last 890
                // - 768 = 122 wide.
                for (var level = 10; level >= 0; level--)
                {
                    for (var col = 0; col * 256 < width; col++)
                    for (var row = 0; row * 256 < height; row++)
                    {
                        expected.Add("collage/collage_files/" + level + "/" + col + "_" + row + ".jpeg");
                        Assert.Equal(Math.Min(256, width - col * 256), szi.Tile(level, col, row).Width);
                        Assert.Equal(Math.Min(256, height - row * 256), szi.Tile(level, col, row).Height);
                    }
                    width = (width + 1) / 2;
                    height = (height + 1) / 2;
                }
                // Set equality also rules out stray entries besides the .dzi and the tiles.
                Assert.Equal(expected, new HashSet<string>(szi.Entries.Keys));

                // The first photo covers x 10-300, the third x 590-880, at full size and scaled.
                Workspace.AssertColor(Workspace.Colors[0], szi.Pixel(150, 110));
                Workspace.AssertColor(Workspace.Colors[2], szi.Pixel(870, 200));
                Workspace.AssertColor(Color.Black, szi.Pixel(885, 110));
                // Level 7 is eight times smaller, so (56, 14) and (92, 14) sample base pixels
                // (448, 112) and (736, 112), inside the second and third photos.
                Workspace.AssertColor(Workspace.Colors[1], szi.Pixel(7, 56, 14));
                Workspace.AssertColor(Workspace.Colors[2], szi.Pixel(7, 92, 14));

                Assert.Equal(100, progress.Last());
                // The temporary tile folder under the output folder must be gone once the build
                // ends.
                Assert.False(Directory.Exists(Path.Combine(ws.Output, "temp", "collage")));
            }
        }

        [Fact]
        public void BuildSzi_BlendsTheOverlayStretchedOverTheCollage()
        {
            using (var ws = new Workspace())
            {
                // Left half white, right half black; stretched to 890 pixels it turns at x 445.
                var overlay = Path.Combine(ws.Output, "overlay.png");
                // The overlay is 20x220 and white on columns 0 to 9.
                using (var bmp = new Bitmap(20, 220))
                {
                    using (var g = Graphics.FromImage(bmp))
                    {
                        g.Clear(Color.Black);
                        g.FillRectangle(Brushes.White, 0, 0, 10, 220);
                    }
                    bmp.Save(overlay, ImageFormat.Png);
                }

                Build(ws, new List<int>(), overlay, 25);
                var szi = ws.ReadSzi();

                // Transparency 25 draws the overlay at 75 percent.
                Workspace.AssertColor(Color.FromArgb(255, 191, 191), szi.Pixel(150, 110));
                // At x 800 the overlay is black, so only a quarter of the photo's colour remains,
                // 255 / 4 rounding to 64.
                Workspace.AssertColor(Color.FromArgb(0, 0, 64), szi.Pixel(800, 110));
                // (150, 5) is in the black border, which under white becomes 0.75 * 255, about
                // 191, in each channel.
                Workspace.AssertColor(Color.FromArgb(191, 191, 191), szi.Pixel(150, 5));
            }
        }
    }
}
