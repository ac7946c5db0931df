/*
 * Runs Worker end to end on photos written into a workspace and checks the results as pixel
 * colours. The tests cover the preview's size and placement, which files the folder listing takes
 * and in what order, progress reporting, the exception for an empty folder, and each watermark
 * mode.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using CollageMakerNet;
using Xunit;

namespace CollageMaker.Tests
{
    public class WorkerTests
    {
        [Fact]
        public void CreatePreview_DrawsEveryPhotoOnA2500PixelJpeg()
        {
            using (var ws = new Workspace())
            {
                ws.Photos(new Size(400, 300), new Size(400, 300), new Size(300, 400));
                // Border 10, spacing 20: photos at x 10, 430, 850; the collage is 1160x420.
                new Worker().CreatePreview(ws.Settings(2000, 10, 20), null);

                using (var preview = ws.ReadPreview())
                {
                    Assert.Equal(2500, preview.Width);
                    // 420 * 2500 / 1160 = 905.2, truncated to 905. The 420 is the tallest photo,
                    // 400, plus both borders.
                    Assert.Equal(905, preview.Height);
                    var scale = 2500f / 1160;
                    Workspace.AssertColor(Workspace.Colors[0], preview.GetPixel((int) (210 * scale), (int) (160 * scale)));
                    Workspace.AssertColor(Workspace.Colors[1], preview.GetPixel((int) (630 * scale), (int) (160 * scale)));
                    // (1000, 210) is the middle of the upright 300x400 photo that starts at x 850.
                    // x 420 lies in the gap from 410 to 430.
                    Workspace.AssertColor(Workspace.Colors[2], preview.GetPixel((int) (1000 * scale), (int) (210 * scale)));
                    Workspace.AssertColor(Color.Black, preview.GetPixel((int) (420 * scale), (int) (160 * scale)));
                }
            }
        }

        [Fact]
        public void CreateCollage_ListsTheJpegsOfTheFolderAndItsSubfoldersInPathOrder()
        {
            using (var ws = new Workspace())
            {
                ws.Photo("a.jpg", 300, 200, Workspace.Colors[0]);
                // The upper-case .JPEG is taken because extensions are compared in lower case; the
                // .png and .txt files are skipped.
                ws.Photo("b.JPEG", 300, 200, Workspace.Colors[1]);
                ws.Photo("sub/c.jpg", 300, 200, Workspace.Colors[2]);
                ws.Photo("sub/d.png", 300, 200, Workspace.Colors[3]);
                File.WriteAllText(Path.Combine(ws.Images, "notes.txt"), "not a photo");
                var progress = new List<int>();

                new Worker().CreateCollage(ws.Settings(1000, 10, 20), progress.Add);

                var szi = ws.ReadSzi();
                // Three 300-pixel photos give 10 + 900 + 2 * 20 + 10 = 960. Ordinal path order
                // puts a, b and then sub/c from left to right.
                szi.AssertSize(960, 220);
                Workspace.AssertColor(Workspace.Colors[0], szi.Pixel(160, 110));
                Workspace.AssertColor(Workspace.Colors[1], szi.Pixel(480, 110));
                Workspace.AssertColor(Workspace.Colors[2], szi.Pixel(800, 110));
                Workspace.AssertColor(Color.Black, szi.Pixel(320, 110));
                Assert.Equal(100, progress.Last());
                // The listing reports count * 5 / total, so three photos give 1, 3 and 5 before
                // later progress climbs to 100.
                Assert.True(progress.Take(3).All(p => p <= 5));
            }

            // A folder without JPEGs stops at the listing instead of laying out an empty collage.
            using (var ws = new Workspace())
                Assert.Throws<FileNotFoundException>(() => new Worker().CreateCollage(ws.Settings(1000, 10, 20), null));
        }

        [Theory]
        [InlineData("notext")]
        [InlineData("text")]
        [InlineData("filename")]
        public void CreateCollage_StampsTheWatermarkOnEveryPhoto(string watermark)
        {
            using (var ws = new Workspace())
            {
                // The same file name in two folders: each photo keeps its own watermarked copy.
                ws.Photo("another_long_name.jpg", 600, 200, Color.Gray);
                ws.Photo("sub/another_long_name.jpg", 600, 200, Color.Navy);
                // Width 2000 with no border or spacing puts the two photos side by side at x 0 and
                // 600.
                var settings = ws.Settings(2000, 0, 0);
                settings.WatermarkSetting = watermark;
                settings.WatermarkText = "I";
                // The empty font name is checked at the end: the modes that draw text must have
                // replaced it with Arial.
                settings.WatermarkFont = "";
                // Position 25 puts the text's middle at 200 * 25 / 100 = 50, hence the 40 to 60
                // range for the average ink height.
                settings.WatermarkPosition = 25;

                new Worker().CreateCollage(settings, null);

                var szi = ws.ReadSzi();
                foreach (var left in new[] {0, 600})
                {
                    // A pixel near the bottom left of each photo, away from the text, shows that
                    // each half keeps its own photo's colour despite the shared file name.
                    Workspace.AssertColor(left == 0 ? Color.Gray : Color.Navy, szi.Pixel(left + 5, 190));
                    // The yellow pixels of the text, within the photo that starts at x = left.
                    var ink = new List<Point>();
                    for (var x = left; x < left + 600; x++)
                    for (var y = 0; y < 200; y += 2)
                    {
                        var c = szi.Pixel(x, y);
                        // Yellow ink means high red and green with low blue, which neither the
                        // gray nor the navy photo matches.
                        if (c.R > 200 && c.G > 200 && c.B < 100)
                            ink.Add(new Point(x - left, y));
                    }

                    if (watermark == "notext")
                    {
                        Assert.Empty(ink);
                        continue;
                    }

                    Assert.NotEmpty(ink);
                    Assert.InRange(ink.Average(p => p.Y), 40, 60);
                    // The ink's horizontal middle must lie near 300, the centre of a 600-wide
                    // photo.
                    Assert.InRange((ink.Min(p => p.X) + ink.Max(p => p.X)) / 2, 280, 320);
                    var inkWidth = ink.Max(p => p.X) - ink.Min(p => p.X);
                    // "text" draws the one-letter WatermarkText, which stays narrow; "filename"
                    // draws the file name, which is wider than 100 pixels.
                    if (watermark == "text")
                        Assert.True(inkWidth < 30, "width of \"I\": " + inkWidth);
                    else
                        Assert.True(inkWidth > 100, "width of the file name: " + inkWidth);
                }

                if (watermark != "notext")
                    Assert.Equal("Arial", settings.WatermarkFont);
            }
        }
    }
}
