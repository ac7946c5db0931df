/*
 * Layout tests that run Worker on generated photo sets and read pixel colours back from the .szi
 * and, where one is built, the preview. Each probe lies in a photo's middle, in a spacing gap or
 * in the border, so a photo moved by a whole gap changes the colour read. Previews are 2500 pixels
 * on the collage's longer side, and each scale maps collage coordinates onto them.
 */
using System.Drawing;
using CollageMakerNet;
using Xunit;

namespace CollageMaker.Tests
{
    /// <summary>
    /// Where CollageArchitect places the photos, seen in the .szi and the preview.
    /// </summary>
    public class LayoutTests
    {
        [Fact]
        public void EachRowStartsBelowTheTallestPhotoOfTheRowBefore()
        {
            using (var ws = new Workspace())
            {
                ws.TallPhotoSet(3);
                var settings = ws.Settings(1300, 10, 20);
                new Worker().CreateCollage(settings, null);
                new Worker().CreatePreview(settings, null);

                // Rows at y 10, 330 and 1250, the last of one photo; photos 20 pixels apart from x 10.
                var szi = ws.ReadSzi();
                // The width is 10 + 3 * 400 + 2 * 20 + 10 = 1260. The last row ends at 1250 + 300
                // + 10 = 1560.
                szi.AssertSize(1260, 1560);
                var centres = new[]
                {
                    new Point(210, 160), new Point(630, 160), new Point(1050, 160), new Point(160, 780),
                    new Point(530, 480), new Point(950, 480), new Point(210, 1400)
                };
                using (var preview = ws.ReadPreview())
                {
                    // 1260 * 2500 / 1560 = 2019.2, truncated to 2019.
                    Assert.Equal(2019, preview.Width);
                    Assert.Equal(2500, preview.Height);
                    var scale = 2500f / 1560;
                    for (var i = 0; i < centres.Length; i++)
                    {
                        // Colour i at centre i confirms that the photos keep their listing order
                        // across rows.
                        Workspace.AssertColor(Workspace.Colors[i], szi.Pixel(centres[i].X, centres[i].Y));
                        Workspace.AssertColor(Workspace.Colors[i],
                            preview.GetPixel((int) (centres[i].X * scale), (int) (centres[i].Y * scale)));
                    }
                }
                // y 1220 is still inside the 900-pixel-high photo of row two (330 to 1230), so row
                // three cannot start before that photo ends.
                Workspace.AssertColor(Workspace.Colors[3], szi.Pixel(160, 1220));
                // x 420 lies in the 20-pixel gap from 410 to 430 between the first two photos; x
                // 1255 is in the right border.
                Workspace.AssertColor(Color.Black, szi.Pixel(420, 160));
                Workspace.AssertColor(Color.Black, szi.Pixel(1255, 160));
            }
        }

        [Fact]
        public void ACollageWhoseWidthIsAMultipleOf256HasFullEdgeTiles()
        {
            using (var ws = new Workspace())
            {
                ws.Photos(new Size(256, 200), new Size(256, 200), new Size(256, 200));
                // Two 256-pixel photos fit the 600-pixel width with no spacing, and the third
                // wraps, giving 512x400.
                new Worker().CreateCollage(ws.Settings(600, 0, 0), null);

                var szi = ws.ReadSzi();
                szi.AssertSize(512, 400);
                // Level 9 is the base here. Column 1 ends exactly at 512, so it is full width,
                // while row 1 holds only 400 - 256 = 144 pixels.
                Assert.Equal(256, szi.Tile(9, 1, 0).Width);
                Assert.Equal(144, szi.Tile(9, 1, 1).Height);
                Workspace.AssertColor(Workspace.Colors[1], szi.Pixel(384, 100));
                Workspace.AssertColor(Workspace.Colors[2], szi.Pixel(128, 300));
                // Level 8 is half size, so (64, 150) is base pixel (128, 300), inside the third
                // photo.
                Workspace.AssertColor(Workspace.Colors[2], szi.Pixel(8, 64, 150));
            }
        }

        [Fact]
        public void APhotoThatAloneFillsATileIsCopiedOnlyAtItsOwnSize()
        {
            // The whole collage is one 200x150 photo: its only tile is an edge tile of that size.
            using (var ws = new Workspace())
            {
                ws.Photos(new Size(200, 150));
                new Worker().CreateCollage(ws.Settings(1000, 0, 0), null);

                var szi = ws.ReadSzi();
                szi.AssertSize(200, 150);
                // The far corner pixel (199, 149) shows the photo is copied whole, with nothing
                // cut at the edge tile.
                Workspace.AssertColor(Workspace.Colors[0], szi.Pixel(199, 149));
            }

            // At half size the first 256x256 photo fills a quarter of tile 0_0; spacing 128 keeps
            // the others out of that tile.
            using (var ws = new Workspace())
            {
                ws.Photos(new Size(256, 256), new Size(256, 256), new Size(256, 256));
                // The fourth argument halves the photos to 128x128. With spacing 128 the second
                // photo starts at x 256 and the third wraps to y 256, so the collage is 384x384.
                new Worker().CreateCollage(ws.Settings(600, 0, 128, 0.5m), null);

                var szi = ws.ReadSzi();
                szi.AssertSize(384, 384);
                Workspace.AssertColor(Workspace.Colors[0], szi.Pixel(64, 64));
                // (200, 200) falls in the spacing below and to the right of the first photo.
                Workspace.AssertColor(Color.Black, szi.Pixel(200, 200));
                Workspace.AssertColor(Workspace.Colors[1], szi.Pixel(320, 64));
            }
        }

        [Fact]
        public void ResizedPhotosKeepTheirPlacesInThePreviewAndTheSzi()
        {
            using (var ws = new Workspace())
            {
                ws.TallPhotoSet(4);
                var settings = ws.Settings(650, 10, 10, 0.5m);
                // The preview is made before the collage here, the reverse of the order in the
                // first test.
                new Worker().CreatePreview(settings, null);
                new Worker().CreateCollage(settings, null);

                // At half size the collage is 640x790; the last photo lies at (220, 630), 200x150.
                var szi = ws.ReadSzi();
                szi.AssertSize(640, 790);
                Workspace.AssertColor(Workspace.Colors[7], szi.Pixel(320, 705));
                Workspace.AssertColor(Workspace.Colors[3], szi.Pixel(85, 400));
                // x 425 is just right of the last photo, which ends at 220 + 200 = 420.
                Workspace.AssertColor(Color.Black, szi.Pixel(425, 705));
                using (var preview = ws.ReadPreview())
                {
                    // 640 * 2500 / 790 = 2025.3, truncated to 2025.
                    Assert.Equal(2025, preview.Width);
                    Assert.Equal(2500, preview.Height);
                    var scale = 2500f / 790;
                    Workspace.AssertColor(Workspace.Colors[7], preview.GetPixel((int) (320 * scale), (int) (705 * scale)));
                    Workspace.AssertColor(Workspace.Colors[0], preview.GetPixel((int) (110 * scale), (int) (85 * scale)));
                    // The 10-pixel border is scaled too, to 31 pixels.
                    Workspace.AssertColor(Color.Black, preview.GetPixel(20, 100));
                }
            }
        }

        [Fact]
        public void AWidthInImagesPutsThatManyPhotosInEachRow()
        {
            using (var ws = new Workspace())
            {
                ws.Photos(new Size(100, 100), new Size(100, 100), new Size(100, 100), new Size(200, 100),
                    new Size(200, 100), new Size(200, 100), new Size(100, 100), new Size(100, 100));
                var settings = ws.Settings(3, 10, 10);
                // With "images", the first argument, 3, counts photos per row instead of pixels.
                settings.MaxWidthType = "images";
                new Worker().CreateCollage(settings, null);
                new Worker().CreatePreview(settings, null);

                // Rows of 3, 3 and 2 photos; the middle row is the widest.
                var szi = ws.ReadSzi();
                // The middle row of three 200-pixel photos gives 10 + 600 + 2 * 10 + 10 = 640
                // wide. Three rows of 100 with borders and spacing give 340 high.
                szi.AssertSize(640, 340);
                // These are the centres of the third, sixth and eighth photos, the last photo of
                // each row.
                var centres = new[] {new Point(280, 60), new Point(530, 170), new Point(170, 280)};
                var colors = new[] {Workspace.Colors[2], Workspace.Colors[5], Workspace.Colors[7]};
                using (var preview = ws.ReadPreview())
                {
                    Assert.Equal(2500, preview.Width);
                    var scale = 2500f / 640;
                    for (var i = 0; i < centres.Length; i++)
                    {
                        Workspace.AssertColor(colors[i], szi.Pixel(centres[i].X, centres[i].Y));
                        Workspace.AssertColor(colors[i],
                            preview.GetPixel((int) (centres[i].X * scale), (int) (centres[i].Y * scale)));
                    }
                }
                // x 400 is right of the first row, which ends at 330, so only background shows
                // there.
                Workspace.AssertColor(Color.Black, szi.Pixel(400, 60));
            }
        }
    }
}
