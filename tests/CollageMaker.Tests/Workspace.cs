/*
 * Test helpers that build a throwaway folder of solid-colour JPEG photos, describe a collage run
 * over it, and read the results back. Workspace creates a unique temporary root with an images and
 * an out folder. Photo, Photos and TallPhotoSet fill the images folder, and Settings points both
 * folders into one Settings object. After a collage has been made, ReadSzi and ReadPreview load
 * collage.szi and collage.jpeg from the output folder. Szi unpacks every zip entry into memory and
 * maps pixel coordinates onto decoded 256-pixel tiles, and Dispose deletes the whole root
 * recursively.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using CollageLib.Collage.Model;
using Xunit;

namespace CollageMaker.Tests
{
    /// <summary>
    /// A folder of solid-colour photos and an output folder, removed after the test.
    /// </summary>
    internal sealed class Workspace : IDisposable
    {
        /// <summary>
        /// Photos picks a colour by photo index, so at most nine photos can be coloured from this
        /// array.
        /// </summary>
        public static readonly Color[] Colors =
        {
            Color.FromArgb(255, 0, 0), Color.FromArgb(0, 255, 0), Color.FromArgb(0, 0, 255),
            Color.FromArgb(255, 255, 0), Color.FromArgb(255, 0, 255), Color.FromArgb(0, 255, 255),
            Color.FromArgb(255, 128, 0), Color.FromArgb(128, 0, 255), Color.FromArgb(255, 255, 255)
        };

        public readonly string Images;
        public readonly string Output;
        private readonly string _root;

        public Workspace()
        {
            // The GUID in "N" form, 32 hex digits with no dashes, gives every Workspace its own
            // root so runs never share files.
            _root = Path.Combine(Path.GetTempPath(), "collage-test-" + Guid.NewGuid().ToString("N"));
            Images = Path.Combine(_root, "images");
            Output = Path.Combine(_root, "out");
            Directory.CreateDirectory(Images);
            Directory.CreateDirectory(Output);
        }

        public void Photo(string relativePath, int width, int height, Color color)
        {
            var path = Path.Combine(Images, relativePath);
            // Creates any subfolders named in relativePath, for example Images/a for "a/p.jpg".
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var bmp = new Bitmap(width, height))
            {
                using (var g = Graphics.FromImage(bmp))
                    g.Clear(color);
                // JPEG is lossy, so read-back colours only approximate the fill colour, which is
                // why AssertColor allows a tolerance.
                bmp.Save(path, ImageFormat.Jpeg);
            }
        }

        /// <summary>
        /// Photos p0.jpg, p1.jpg, ... in the order given, coloured from Colors.
        /// </summary>
        public void Photos(params Size[] sizes)
        {
            for (var i = 0; i < sizes.Length; i++)
                Photo("p" + i + ".jpg", sizes[i].Width, sizes[i].Height, Colors[i]);
        }

        /// <summary>
        /// Three 400x300 photos, one 300x900, then the given number of 400x300 photos.
        /// </summary>
        public void TallPhotoSet(int after)
        {
            var sizes = new List<Size> {new Size(400, 300), new Size(400, 300), new Size(400, 300), new Size(300, 900)};
            // For example, after = 2 gives six photos p0 to p5, with p3 the tall one.
            sizes.AddRange(Enumerable.Repeat(new Size(400, 300), after));
            Photos(sizes.ToArray());
        }

        /// <summary>
        /// Settings as MainWindow.CollectSettings fills them, with no watermark and no overlay.
        /// </summary>
        public Settings Settings(int maxWidth, int border, int spacing, decimal resizing = 1)
        {
            return new Settings
            {
                BorderInPx = border,
                CollageFilename = "collage",
                ImageFolder = Images,
                OutputFolder = Output,
                ImageResizing = resizing,
                ImageSpacing = spacing,
                MaxWidth = maxWidth,
                MaxWidthType = "pixels",
                WatermarkSetting = "notext",
                WatermarkText = "",
                WatermarkFont = "DejaVu Sans",
                WatermarkFontsize = 20,
                WatermarkPosition = 50,
                JpegQuality = 90,
                OverlayImageFilename = "",
                OverlayTransparency = -1,
                BackgroundColor = Color.FromArgb(255, 0, 0, 0),
                FontColor = Color.FromArgb(255, 255, 255, 0)
            };
        }

        public Szi ReadSzi()
        {
            // The name matches the CollageFilename "collage" that Settings sets.
            return new Szi(Path.Combine(Output, "collage.szi"));
        }

        public Bitmap ReadPreview()
        {
            // The bytes are read into memory first so the Bitmap does not keep the file open, and
            // Dispose can still delete the folder.
            return new Bitmap(new MemoryStream(File.ReadAllBytes(Path.Combine(Output, "collage.jpeg"))));
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        public static void AssertColor(Color expected, Color actual)
        {
            // Each channel must differ by less than 40; expected (255,0,0) accepts (230,20,10) but
            // rejects (200,0,0).
            Assert.True(Math.Abs(expected.R - actual.R) < 40 && Math.Abs(expected.G - actual.G) < 40 &&
                        Math.Abs(expected.B - actual.B) < 40, "expected " + expected + ", got " + actual);
        }
    }

    /// <summary>
    /// The entries of a .szi file; tiles are read by level and pixel position.
    /// </summary>
    internal sealed class Szi
    {
        public readonly Dictionary<string, byte[]> Entries = new Dictionary<string, byte[]>();
        private readonly Dictionary<string, Bitmap> _tiles = new Dictionary<string, Bitmap>();
        public readonly int BaseLevel;

        public Szi(string path)
        {
            using (var zip = ZipFile.OpenRead(path))
            {
                foreach (var entry in zip.Entries)
                {
                    using (var stream = entry.Open())
                    using (var ms = new MemoryStream())
                    {
                        stream.CopyTo(ms);
                        Entries.Add(entry.FullName, ms.ToArray());
                    }
                }
            }
            // Tile entries are named like collage/collage_files/<level>/<col>_<row>.jpeg, so the
            // third path segment is the level. The highest level is the full-resolution one, and
            // Max throws when no .jpeg entry exists.
            BaseLevel = Entries.Keys.Where(k => k.EndsWith(".jpeg")).Max(k => int.Parse(k.Split('/')[2]));
        }

        public Bitmap Tile(int level, int col, int row)
        {
            var name = "collage/collage_files/" + level + "/" + col + "_" + row + ".jpeg";
            // Each tile is decoded only once and then reused for later pixel reads.
            if (!_tiles.ContainsKey(name))
                _tiles[name] = new Bitmap(new MemoryStream(Entries[name]));
            return _tiles[name];
        }

        public Color Pixel(int level, int x, int y)
        {
            // Tiles are 256 pixels with no overlap. For example, x = 300, y = 10 reads tile 1_0 at
            // (44, 10).
            return Tile(level, x / 256, y / 256).GetPixel(x % 256, y % 256);
        }

        public Color Pixel(int x, int y)
        {
            return Pixel(BaseLevel, x, y);
        }

        public void AssertSize(int width, int height)
        {
            // The match is on exact text, including the two spaces between the Height and Width
            // attributes.
            Assert.Contains("Height=\"" + height + "\"  Width=\"" + width + "\"",
                Encoding.UTF8.GetString(Entries["collage/collage.dzi"]));
        }
    }
}
