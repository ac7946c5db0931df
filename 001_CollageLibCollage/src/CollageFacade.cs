using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using CollageLib.Collage;
using CollageLib.Collage.Model;
using CollageLib.Images.Model;
using SimSziBuilder.Models;
using SimSziBuilder.SziWriter;

namespace CollageLib
{
    /// <summary>
    /// The steps that the window runs: list the photos, lay out the collage, then write either the
    /// .szi or the preview, all into OutputFolder under CollageFilename.
    /// </summary>
    public class CollageFacade
    {
        private readonly Settings _settings;
        private List<ImageObj> _imageList;
        private TilesContent _tilesContent;

        public CollageFacade(Settings settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// Lists the JPEG files of ImageFolder and its subfolders in path order, with their pixel
        /// sizes; progress goes up to 5 percent.
        /// </summary>
        public void CreateImageList(Action<int> updateProgress)
        {
            var files = Directory.GetFiles(_settings.ImageFolder, "*", SearchOption.AllDirectories)
                .Where(f => new[] {".jpg", ".jpeg"}.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .OrderBy(f => f, StringComparer.Ordinal)
                .ToList();
            // Without photos the collage would have no size and the pyramid no top level.
            if (files.Count == 0)
                throw new FileNotFoundException("There are no JPEG images in " + _settings.ImageFolder);

            _imageList = new List<ImageObj>();
            foreach (var file in files)
            {
                using (var stream = File.OpenRead(file))
                using (var image = Image.FromStream(stream, false, false))
                {
                    _imageList.Add(new ImageObj
                    {
                        Filename = file,
                        FilenameWithRelativePath = file.Substring(_settings.ImageFolder.Length)
                            .TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
                        Width = image.Width,
                        Height = image.Height
                    });
                }
                updateProgress?.Invoke(_imageList.Count * 5 / files.Count);
            }
        }

        public void CreateCollage(Action<int> updateProgress)
        {
            _tilesContent = new CollageArchitect(_imageList, _settings).CreateCollage(updateProgress);
        }

        public void BuildSzi(Action<int> updateProgress)
        {
            new SziBuilder(Path.Combine(_settings.OutputFolder, _settings.CollageFilename + ".szi"), _tilesContent, 256,
                _settings.BackgroundColor, _settings.JpegQuality, _settings.OverlayImageFilename,
                _settings.OverlayTransparency).BuildSzi(updateProgress);
        }

        public void CreatePreview(Action<int> updateProgress)
        {
            new CollageArchitect(_imageList, _settings).CreatePreviewImage(updateProgress);
        }
    }
}
