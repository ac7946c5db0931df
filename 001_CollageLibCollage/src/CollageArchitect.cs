/*
 * Lays out a list of images in rows within a maximum width, cuts each placed image into 256-pixel
 * tile pieces collected by tile address in a TilesContent, and can separately render a scaled JPEG
 * preview of the same layout. CreateCollage first asks CalculateCollageWidthAndHeight for the full
 * collage size, then walks the images again with the same wrap rule. On that walk it may write a
 * watermarked PNG per image and hands each position to WriteToTilesContent.
 * CalculateCollageWidthAndHeight also records each row's image count and tallest height, and
 * CreatePreviewImage uses these to break rows at the same images. The _posX and _posY fields carry
 * the layout cursor from CreateCollage into AddHeader, so the header strip lands where the last
 * row left the cursor.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using CollageLib.Collage.Model;
using CollageLib.Core.Helpers;
using CollageLib.Images.Model;
using SimSziBuilder.Models;

namespace CollageLib.Collage
{
    /// <summary>
    /// One instance holds one image list and one Settings object; CreateCollage resets the cursor
    /// on entry and fills a new TilesContent on each call, and it sets PngFilename on the caller's
    /// ImageObj items.
    /// </summary>
    public class CollageArchitect
    {
        private List<ImageObj> _iList;
        /// <summary>
        /// Layout cursor in collage pixels, also read by AddHeader and AddLine to place their
        /// strip.
        /// </summary>
        private int _posX;
        private int _posY;
        private Settings _settings;
        private readonly string _workingDir;
        /// <summary>
        /// Edge length of every tile in pixels; WriteToTilesContent divides positions by it to get
        /// tile addresses.
        /// </summary>
        private readonly int _tilesize;
        private readonly Action<string, int> _updateProgress;

        /// <summary>
        /// Internal header counter to always have uniqe filenames for Headers in CollageLib
        /// </summary>
        private int _headerCounter;

        /// <summary>
        /// The working folder OutputFolder/temp/CollageFilename is created here, so it exists
        /// before any header or PNG file is written.
        /// </summary>
        public CollageArchitect(List<ImageObj> imageList, Settings settings, Action<string, int> updateProgress = null)
        {
            _iList = imageList;
            _settings = settings;
            _tilesize = 256;
            _posX = 0; _posY = 0;
            _updateProgress = updateProgress;
            _headerCounter = 1;
            _workingDir = Path.Combine(_settings.OutputFolder, "temp", _settings.CollageFilename);
            Directory.CreateDirectory(_workingDir);
        }

        /// <summary>
        /// Positions start at the border, not zero; rows wrap where CalculateCollageWidthAndHeight
        /// wraps them, so the collage keeps the computed size.
        /// </summary>
        public TilesContent CreateCollage(Action<int> updateProgress)
        {
            //If Headline is needed: Create Headline Image and store to TilesContent-Object
            var tilesContent = new TilesContent();
            // Images start inside the top-left border; the header strip is tiled after the rows by
            // AddHeader.
            _posX = _settings.BorderInPx;
            _posY = _settings.BorderInPx;
            // The size is needed first because WriteToTilesContent uses the final Width and Height
            // to find the right and bottom edge tiles.
            var dimension = CalculateCollageWidthAndHeight();
            tilesContent.Width = dimension.Width;
            tilesContent.Height = dimension.Height;
            var imageCounter = 1;
            // Tallest scaled height in the current row; on a wrap it sets how far _posY moves
            // down.
            int maxHeightInRow = 0;
            var headline = "";

            // The body runs once; after the image pass _posY is moved below the last row.
            for (var i = 1; i < 2; i++)
            {
                var imageInRow = 0;

                foreach (var img in _iList)
                {
                    imageInRow++;

                    //Check if new row is needed, at the same place as CalculateCollageWidthAndHeight
                    if (_settings.MaxWidthType == "images"
                        ? imageInRow > _settings.MaxWidth
                        : _posX + _settings.ImageSpacing +
                          (img.Width * _settings.ImageResizing) + _settings.BorderInPx > _settings.MaxWidth)
                    {
                        // A wrap resets x to the border, moves y down by the finished row's
                        // tallest image plus spacing, and counts the current image as the first of
                        // the new row. Example with border 10, spacing 5, MaxWidth 230 and
                        // 100-pixel images at scale 1: the second image gives 115+5+100+10 = 230,
                        // which is not over, but the third gives 220+5+100+10 = 335 and wraps.
                        _posX = _settings.BorderInPx;
                        _posY += maxHeightInRow + _settings.ImageSpacing;
                        maxHeightInRow = 0;
                        imageInRow = 1;
                    }

                    //Check for most height within a row:
                    if ((img.Height * _settings.ImageResizing) > maxHeightInRow)
                        maxHeightInRow = (int) (img.Height * _settings.ImageResizing);

                    // A PNG is written only when a watermark is wanted; with "notext"
                    // img.PngFilename is passed to the tiles as it already is.
                    if (_settings.WatermarkSetting != "notext")
                    {
                        string watermarkText;
                        // The loaded source bitmap is replaced by the overlay result below, and
                        // each of the two is disposed after use.
                        var processedBitmap = new Bitmap(img.Filename);

                        if (_settings.WatermarkSetting != "notext")
                        {
                            if (string.IsNullOrEmpty(_settings.WatermarkFont))
                            {
                                // The default is written into the shared Settings, so it stays set
                                // for later images and for the caller.
                                _settings.WatermarkFont = "Arial";
                            }

                            Directory.CreateDirectory(Path.Combine(_settings.OutputFolder, "temp", _settings.CollageFilename, "png"));
                            // With "filename" the image's relative path is the mark text; any
                            // other setting uses WatermarkText.
                            if (_settings.WatermarkSetting == "filename")
                            {
                                watermarkText = img.FilenameWithRelativePath;
                            }
                            else
                            {
                                watermarkText = _settings.WatermarkText;
                            }

                            // The using disposes the loaded bitmap once the overlay call returns;
                            // processedBitmap then refers to the returned bitmap.
                            using (var loadedBitmap = processedBitmap)
                                processedBitmap = FileInstance.CreateImageOverlays.CreateOverlayForSingleFileFromPng(loadedBitmap,
                                    watermarkText, _settings);
                        }

                        // The PNG bytes are taken before the overlay bitmap is disposed on the
                        // next line.
                        var pngByteArray = FileInstance.CreateImageOverlays.ConvertBitmapToPng(processedBitmap);
                        processedBitmap.Dispose();
                        // The PNG keeps the image's relative path, so two images with the same
                        // name in different folders get PNGs of their own.
                        img.PngFilename = Path.Combine(_settings.OutputFolder, "temp", _settings.CollageFilename, "png",
                            img.FilenameWithRelativePath + ".png");
                        // Creates any subfolders that the relative path adds under png, since
                        // File.WriteAllBytes does not create folders.
                        Directory.CreateDirectory(Path.GetDirectoryName(img.PngFilename));
                        File.WriteAllBytes(img.PngFilename, pngByteArray);
                    }

                    //Write all information for creation of one Image into data container that contains all information
                    WriteToTilesContent(tilesContent, _posX, _posY, img.Width, img.Height, img.Filename, img.PngFilename, _settings.ImageResizing);

                    //calulate next x for push to next x-position
                    _posX += (int) (img.Width * _settings.ImageResizing) + _settings.ImageSpacing;

                    imageCounter++;

                    // Maps progress to about 5 to 10 percent: with 10 images the first reports
                    // 2*5/10+5 = 6 and the last 11*5/10+5 = 10 after truncation.
                    updateProgress?.Invoke((int) (imageCounter * 100f * 0.05 / _iList.Count) + 5);
                }

                // Only an empty image list leaves imageInRow at 0, and then y is not advanced.
                if (imageInRow == 0)
                    break;
                // Leaves _posY below the last row plus one spacing, which is where AddHeader
                // places the header.
                _posY += maxHeightInRow + _settings.ImageSpacing;
            }

            headline = "(C) ZentaRo 2019-2020, unregistered version";
            // The fixed notice text becomes a header strip only when HeadlineHeight is positive;
            // _headerCounter in the file name keeps successive header files apart.
            if (_settings.HeadlineHeight > 0)
            {
                AddHeader(headline, tilesContent, Path.Combine(_workingDir, "header" + _headerCounter + ".jpg"),
                    _settings.BackgroundColor, Color.Beige);
            }

            return tilesContent;
        }

        /// <summary>
        /// This method calculates the overall height and width of the collage.
        /// </summary>
        /// <param name="updateProgress">Can update progress-bar if called with Action parameter</param>
        private Dimension CalculateCollageWidthAndHeight(Action<int> updateProgress = null)
        {
            var dim = new Dimension {NumberOfImagesInRow = new List<int>(), Width = 0, Height = 0};

            // y starts below the top border and the headline strip, so the height includes both.
            var y = _settings.BorderInPx;
            var maxHeightInRow = 0;
            var width = 0;

            //Add Headline
            y += _settings.HeadlineHeight;

            // The body runs once; images counts the current row and is compared with MaxWidth in
            // "images" mode.
            for (var row = 0; row < 1; row++)
            {
                var images = 0;
                var tempPosX = _settings.BorderInPx;
                var imageCounter = 0;

                foreach (var img in _iList)
                {
                    imageCounter++;
                    // Reports 0 to 5 percent: image k of n gives k/n*5, truncated.
                    updateProgress?.Invoke((int) (((float) imageCounter / _iList.Count) * 0.05 * 100));

                    images++;

                    // When the next image would cross MaxWidth (or, with MaxWidthType "images", be
                    // more than MaxWidth images), the finished row's width, image count and tallest
                    // height are stored before starting a new row.
                    if (_settings.MaxWidthType == "images"
                        ? images > _settings.MaxWidth
                        : tempPosX + _settings.ImageSpacing + (img.Width * _settings.ImageResizing) +
                          _settings.BorderInPx > _settings.MaxWidth)
                    {
                        // Width tracks the widest row end including the right border; tempPosX
                        // still holds the trailing spacing, which is removed once at the end.
                        if (width < tempPosX + _settings.BorderInPx) width = tempPosX + _settings.BorderInPx;

                        tempPosX = _settings.BorderInPx;
                        y += maxHeightInRow + _settings.ImageSpacing;
                        // images-1 because the current image already belongs to the new row; when
                        // the first image alone is too wide in pixel mode, a row of 0 images with
                        // height 0 is recorded before it.
                        dim.NumberOfImagesInRow.Add(images - 1);
                        dim.RowHeights.Add(maxHeightInRow);
                        images = 1;
                        maxHeightInRow = 0;
                    }

                    if ((img.Height * _settings.ImageResizing) > maxHeightInRow)
                    {
                        maxHeightInRow = (int) (img.Height * _settings.ImageResizing);
                    }

                    // Spacing is added after every image, so each row end carries one extra
                    // spacing.
                    tempPosX += (int) (img.Width * _settings.ImageResizing) + _settings.ImageSpacing;

                    if (width < tempPosX + _settings.BorderInPx) width = tempPosX + _settings.BorderInPx;
                }

                // The last, unfinished row is always recorded, with count 0 when the list is
                // empty.
                dim.NumberOfImagesInRow.Add(images);
                dim.RowHeights.Add(maxHeightInRow);

                // With no images the break skips the last row height, leaving y at border plus
                // headline.
                if (images == 0)
                    break;
                y += maxHeightInRow + _settings.ImageSpacing;
            }

            // Example: border 10, spacing 5, two 100-pixel images in one row 80 high, no headline:
            // width reaches 220+10 = 230, so Width = 225 = 10+100+5+100+10; y = 10+85 = 95, so
            // Height = 95+10-5 = 100 = 10+80+10.
            dim.Width = width - _settings.ImageSpacing;
            dim.Height = y + _settings.BorderInPx - _settings.ImageSpacing;

            return dim;
        }

        /// <summary>
        /// Draws a reduced copy of the layout into one JPEG, CollageFilename.jpeg in OutputFolder,
        /// and reads each row's break point and height from the size pass instead of measuring
        /// again; no header text is drawn here.
        /// </summary>
        public void CreatePreviewImage(Action<int> updateProgress)
        {
            var dim = this.CalculateCollageWidthAndHeight(updateProgress);
            float scale;
            int previewWidth, previewHeight;
            // Example: a 5000x2000 collage is wider, so scale = 2500/5000 = 0.5 and the preview is
            // 2500x1000; equal sides take the width branch.
            if (dim.Height > dim.Width)
            {
                // Scales the longer side to 2500 pixels; the computed size already includes
                // ImageResizing, so photos are drawn at their resized size times this scale.
                scale = 2500f / dim.Height;
                previewHeight = 2500;
                previewWidth = (int) (dim.Width * scale);
            }
            else
            {
                scale = 2500f / dim.Width;
                previewWidth = 2500;
                previewHeight = (int) (dim.Height * scale);
            }

            // The background fill makes the border, gaps and headline area show BackgroundColor.
            var bmp = new Bitmap(previewWidth, previewHeight);
            using (var g = Graphics.FromImage(bmp))
            {
                using (var backgroundColorBrush = new SolidBrush(_settings.BackgroundColor))
                {
                    g.FillRectangle(backgroundColorBrush, 0, 0, previewWidth, previewHeight);
                }
            }

            int x;
            var y = (int) (_settings.BorderInPx * scale);
            // rows is 1, so the outer loop runs once; row indexes the per-row lists in dim.
            var rows = 1;

            // The border and headline are scaled like everything else.
            y += (int) (_settings.HeadlineHeight * scale);

            var row = 0;

            for (var r = 0; r < rows; r++)
            {
                var images = 0;
                x = (int) (_settings.BorderInPx * scale);
                var imageCounter = 0;

                foreach (var img in _iList)
                {
                    images++;
                    imageCounter++;
                    // Wraps once the row holds as many images as the size pass counted for it; y
                    // moves by that row's stored height plus spacing, scaled.
                    if (images > dim.NumberOfImagesInRow[row])
                    {
                        x = (int) (_settings.BorderInPx * scale);
                        y += (int) ((dim.RowHeights[row] + _settings.ImageSpacing) * scale);
                        images = 1;
                        row++;
                    }

                    // Each source is loaded at full size and resized by ImageResizing times scale
                    // before it is copied in; both bitmaps are disposed right after.
                    Image currentImage = Image.FromFile(img.Filename);
                    var resized = ImageMethods.ResizeImage(currentImage, _settings.ImageResizing * Convert.ToDecimal(scale));
                    var srcRegion = new Rectangle(0, 0, resized.Width, resized.Height);
                    var dstRegion = new Rectangle(x, y, resized.Width, resized.Height);
                    ImageMethods.CopyRegionIntoImage(resized, srcRegion, ref bmp, dstRegion);
                    resized.Dispose();
                    currentImage.Dispose();

                    // x advances by the scaled width plus spacing, truncated to whole pixels at
                    // each step.
                    x += (int) (((float) (img.Width * _settings.ImageResizing) + _settings.ImageSpacing) * scale);

                    // Reports 10 to 100 percent: image k of n gives k/n*90+10, truncated.
                    updateProgress?.Invoke((int) (((float) imageCounter / _iList.Count) * 0.9 * 100) + 10);
                }
            }

            // JPEG quality 85; the stream is rewound so its bytes can be read from the start into
            // the file.
            var ms = ImageMethods.SaveJpegToMem(bmp, 85);
            bmp.Dispose();
            ms.Position = 0;

            using (var fs = new FileStream(Path.Combine(_settings.OutputFolder, _settings.CollageFilename + ".jpeg"),
                FileMode.Create, FileAccess.Write))
            {
                var ba = new Byte[ms.Length];
                ms.Read(ba, 0, (int) (ms.Length));
                fs.Write(ba, 0, ba.Length);
                ms.Close();
            }
        }

        /// <summary>
        /// Splits one placed rectangle into the pieces that fall on each 256-pixel tile and appends
        /// a SourceImage per piece to the tile under key "X_Y". Target offsets place a piece inside
        /// its tile, source offsets place it inside the image, and crop sizes give its extent.
        /// tilesContent.Width and Height must already be set.
        /// </summary>
        private void WriteToTilesContent(TilesContent tilesContent, int x, int y, int width, int height, string filename,
            string pngFilename = null, decimal imageResize = 1)
        {
            var firstTile = new Tile();
            // Example at x=300: address 300/256 = 1 and offset 300-256 = 44.
            firstTile.AddressX = x / _tilesize;
            firstTile.AddressY = y / _tilesize;

            firstTile.OffsetY = y - firstTile.AddressY * _tilesize;
            firstTile.OffsetX = x - firstTile.AddressX * _tilesize;

            var lastTile = new Tile();
            var boundaryTile = new Tile();
            // Last tile column and row of the whole collage; for example, width 600 gives
            // ceil(600/256)-1 = 2.
            boundaryTile.AddressY = (int) Math.Ceiling((float) tilesContent.Height / _tilesize) - 1;
            boundaryTile.AddressX = (int) Math.Ceiling((float) tilesContent.Width / _tilesize) - 1;
            // The span counts the first offset: offset 44 and width 400 cover ceil(444/256) = 2
            // tiles, so the last X address is first+1.
            lastTile.AddressY = firstTile.AddressY + (int) Math.Ceiling(((float) height + (float) firstTile.OffsetY) / _tilesize) - 1;
            lastTile.AddressX = firstTile.AddressX + (int) Math.Ceiling(((float) width + (float) firstTile.OffsetX) / _tilesize) - 1;

            var xTiles = lastTile.AddressX - firstTile.AddressX + 1;
            var yTiles = lastTile.AddressY - firstTile.AddressY + 1;

            // offsetSourceY accumulates across tile rows, while offsetSourceX restarts at 0 in
            // each row.
            var cropY = 0;
            var offsetTargetY = 0;
            var offsetSourceY = 0;
            for (var y1 = 0; y1 < yTiles; y1++)
            {
                var cropX = 0;
                var offsetSourceX = 0;
                // Vertical pieces: the first tile row takes what is left below the offset, middle
                // rows take full tiles and the last row takes the remainder; height 200 at offset
                // 100 gives 156 then 44.
                switch (yTiles)
                {
                    case 1: // includes 1 file within a tile
                        offsetTargetY = firstTile.OffsetY;
                        cropY = height;
                        break;
                    case 2: // includes 2 files within a tiles
                        if (y1 == 0)
                        {
                            offsetTargetY = firstTile.OffsetY;
                            cropY = _tilesize - firstTile.OffsetY;
                        }
                        else
                        {
                            cropY = height - (_tilesize - firstTile.OffsetY);
                            offsetTargetY = 0;
                        }
                        break;
                    default:
                        if (y1 == 0)
                        {
                            offsetTargetY = firstTile.OffsetY;
                            cropY = _tilesize - firstTile.OffsetY;
                        }
                        else if (y1 == yTiles - 1)
                        {
                            // The remainder after the first piece and yTiles-2 full tiles; for
                            // height 600 at offset 100 (3 tiles) it is 600-156-256 = 188.
                            cropY = height - (_tilesize - firstTile.OffsetY) - (yTiles - 2) * _tilesize;
                            offsetTargetY = 0;
                        }
                        else
                        {
                            cropY = _tilesize;
                            offsetTargetY = 0;
                        }

                        break;
                }

                for (var x1 = 0; x1 < xTiles; x1++)

                {
                    var cropWidth = 0;
                    var thisTile = new Tile();

                    // The same split horizontally; width 400 at offset 44 gives 212 then 188, with
                    // source offsets 0 and 212.
                    switch (xTiles)
                    {
                        case 1: // includes 1 file within a tile
                            thisTile.OffsetX = firstTile.OffsetX;
                            cropWidth = width;
                            break;
                        case 2: // includes 2 files within a tiles
                            if (x1 == 0)
                            {
                                thisTile.OffsetX = firstTile.OffsetX;
                                cropWidth = _tilesize - firstTile.OffsetX;
                            }
                            else
                            {
                                cropWidth = width - (_tilesize - firstTile.OffsetX);
                                thisTile.OffsetX = 0;
                            }

                            break;
                        default:
                            if (x1 == 0)
                            {
                                thisTile.OffsetX = firstTile.OffsetX;
                                cropWidth = _tilesize - firstTile.OffsetX;
                            }
                            else if (x1 == xTiles - 1)
                            {
                                cropWidth = width - (_tilesize - firstTile.OffsetX) - (xTiles - 2) * _tilesize;
                                thisTile.OffsetX = 0;
                            }
                            else
                            {
                                cropWidth = _tilesize;
                                thisTile.OffsetX = 0;
                            }

                            break;
                    } // end switch

                    // Crop sizes come from width and height as passed; imageResize and pngFilename
                    // are only carried on the SourceImage.
                    SourceImage sourceImage = new SourceImage
                    {
                        Filename = filename,
                        ImageWidth = width,
                        ImageHeight = height,
                        OffsetTargetX = thisTile.OffsetX,
                        OffsetTargetY = offsetTargetY,
                        OffsetSourceX = offsetSourceX,
                        OffsetSourceY = offsetSourceY,
                        CropWidth = cropWidth,
                        CropHeight = cropY,
                        ImageResize = imageResize,
                        PngFilename = pngFilename
                    }; // end sourceImage

                    thisTile.AddressY = firstTile.AddressY + y1;
                    thisTile.AddressX = firstTile.AddressX + x1;
                    // This key groups pieces of different images that land on the same tile.
                    thisTile.XyAddress = thisTile.AddressX + "_" + thisTile.AddressY;
                    // Edge tiles are cut to the remainder of the collage size; when that size is
                    // an exact multiple of 256 they are full tiles.
                    if (thisTile.AddressX == boundaryTile.AddressX)
                        thisTile.Width = (tilesContent.Width - 1) % _tilesize + 1;
                    else
                        thisTile.Width = _tilesize;
                    if (thisTile.AddressY == boundaryTile.AddressY)
                        thisTile.Height = (tilesContent.Height - 1) % _tilesize + 1;
                    else
                        thisTile.Height = _tilesize;

                    // Only the first Tile made for a key is stored; later pieces only append their
                    // SourceImage, so its size fields come from that first call.
                    if (!tilesContent.Tiles.ContainsKey(thisTile.XyAddress))
                    {
                        tilesContent.Tiles.Add(thisTile.XyAddress, thisTile);
                    }

                    tilesContent.Tiles[thisTile.XyAddress].SourceImages.Add(sourceImage);

                    // This set reaches the stored tile only when this call was the one that added
                    // it.
                    thisTile.OffsetY = offsetTargetY;
                    offsetSourceX += cropWidth;
                } // end for x

                offsetSourceY += cropY;
            } // end for y
        }

        /// <summary>
        /// Renders the header JPEG at filename, sized to the collage width minus both borders, then
        /// tiles it at the border and the current _posY like an image without PNG. _headerCounter
        /// rises afterward so the next header gets a new name.
        /// </summary>
        private void AddHeader(string text, TilesContent tilesContent, string filename, Color backgroundColor,
            Color fontColor)
        {
            var ch = new CollageHeader(tilesContent.Width - 2 * _settings.BorderInPx, _settings.HeadlineHeight, text,
                filename, backgroundColor, fontColor);
            ch.CreateCollageHeader();
            this.WriteToTilesContent(tilesContent, _settings.BorderInPx, _posY, tilesContent.Width - 2 * _settings.BorderInPx,
                _settings.HeadlineHeight, filename);
            _headerCounter++;
        }

        /// <summary>
        /// Works like AddHeader with a caller-given height but leaves _headerCounter unchanged, so
        /// the caller's filename alone decides whether earlier files are overwritten.
        /// </summary>
        private void AddLine(int height, string text, TilesContent tilesContent, string filename, Color backgroundColor,
            Color fontColor)
        {
            var ch = new CollageHeader(tilesContent.Width - 2 * _settings.BorderInPx, height, text,
                filename, backgroundColor, fontColor);
            ch.CreateCollageHeader();
            this.WriteToTilesContent(tilesContent, _settings.BorderInPx, _posY, tilesContent.Width - 2 * _settings.BorderInPx,
                height, filename);
        }
    }
}
