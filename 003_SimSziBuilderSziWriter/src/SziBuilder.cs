/*
 * Builds a tiled image pyramid as JPEG tiles in an uncompressed zip, plus a Deep Zoom descriptor.
 * The constructor sets up a temp cache directory beside the output, the pyramid layout, reusable
 * blank tiles and the zip writer, so the output file already exists before BuildSzi runs. BuildSzi
 * walks the full-resolution level row by row, encoding each tile and writing it both to the disk
 * cache and to the zip. After every second row, and after the last row, it calls WriteSziRow,
 * which halves 2x2 cached tiles into the next coarser level and recurses upward the same way.
 * Child tiles are deleted from the cache once their parent is written, and the whole temp
 * directory is removed at the end.
 */
using SimSziBuilder.Models;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace SimSziBuilder.SziWriter
{
    public class SziBuilder
    {
        private int _tileSize;

        private int _width;

        private int _height;

        private TilesContent _tC;

        private string _sziFilename;

        private FileCache _fC;

        private Color _bgColor;

        private PyramidLayout _pL;

        /// <summary>
        /// Base-size empty tile already encoded as JPEG at quality 30; BuildSzi rewinds it and
        /// copies it for every missing full-size tile instead of encoding it again.
        /// </summary>
        private readonly MemoryStream _emptyTile;

        /// <summary>
        /// Full-size background tile; every use works on a clone that is disposed afterwards, so
        /// this instance stays intact for the builder's lifetime.
        /// </summary>
        private readonly Bitmap _standardBlankTile;

        private Action<int> _updateProgress;

        private int _jpegQuality;

        private ZipWriter _zip;

        private string _cacheDir;

        private string _tempDir;

        /// <summary>
        /// Zip folder that holds one folder per zoom level, e.g. for output slide.szi it is slide
        /// joined with slide_files; set at the start of BuildSzi and read by WriteSziRow.
        /// </summary>
        private string _zipEntryRootPathForTiles;

        private string _overlayImage;

        private int _overlayTransparency;

        /// <summary>
        /// compression is the JPEG quality, and values outside 35..100 fall back to 85. The zip
        /// writer is created here, so constructing a builder already creates or overwrites
        /// sziFilename.
        /// </summary>
        public SziBuilder(string sziFilename, TilesContent tilescontent, int tileSize, Color bgColor, int compression = 85, string overlayImage = "", int overlayTransparency = -1)
        {
            if (compression < 35 || compression > 100)
            {
                _jpegQuality = 85;
            }
            else
                _jpegQuality = compression;
            _sziFilename = sziFilename;
            // For output out/slide.szi the cache is out/temp/slide/cache and the temp directory is
            // its parent; CreateDirectory makes both levels at once.
            _cacheDir = Path.Combine(Path.GetDirectoryName(_sziFilename), "temp", Path.GetFileNameWithoutExtension(_sziFilename), "cache");
            _tempDir = Path.Combine(Path.GetDirectoryName(_sziFilename), "temp", Path.GetFileNameWithoutExtension(_sziFilename));
            Directory.CreateDirectory(_cacheDir);
            _tileSize = tileSize;
            _width = tilescontent.Width;
            _height = tilescontent.Height;
            _tC = tilescontent;
            _bgColor = bgColor;
            _overlayImage = overlayImage;
            _overlayTransparency = overlayTransparency;
            _pL = new PyramidLayout(_width, _height, _tileSize);
            //cache items we will recycle in loops:
            _standardBlankTile = ImageHelper.CreateBlankTile(_tileSize, _tileSize, _tileSize, _bgColor);
            // Encoded at a fixed quality of 30 whatever the configured quality is.
            _emptyTile = ImageHelper.SaveJpegToMem(ImageHelper.CreateBlankTile(_tileSize, _tileSize, _tileSize, _bgColor, _standardBlankTile), 30);
            _fC = new FileCache(_cacheDir);
            _zip = new ZipWriter(sziFilename);
        }

        /// <summary>
        /// updateProgress receives percentages from 10 to 100 as base tiles finish. Call this only
        /// once per builder: it closes the zip and deletes the cache and temp directory at the end.
        /// </summary>
        public void BuildSzi(Action<int> updateProgress = null)
        {
            _updateProgress = updateProgress;
            int row, col = 0;
            string curTile;
            Bitmap curBitmap;
            int tiles_done = 0;
            SziOverlay overlays = null;

            // The overlay is loaded only when the path contains ".png"; otherwise overlays stays
            // null and every tile skips merging.
            if (_overlayImage.Contains(".png"))
            {
                Bitmap slideOverlayBmp = new Bitmap(_overlayImage);
                overlays = new SziOverlay(slideOverlayBmp, _overlayTransparency, _width, _height, _tileSize);
            }

            // The last pyramid entry is the full-resolution level; progress counts only its tiles,
            // so coarser levels built by WriteSziRow add no progress.
            int totalTiles = _pL.Pyramid[_pL.Pyramid.Count - 1].numRow * _pL.Pyramid[_pL.Pyramid.Count - 1].numCol;
            _zipEntryRootPathForTiles = Path.Combine(Path.GetFileNameWithoutExtension(_sziFilename), Path.GetFileNameWithoutExtension(_sziFilename) + "_files");            
            for (row = 0; row < _pL.Pyramid[_pL.Pyramid.Count - 1].numRow; row++)
            {
                col = 0;
                for (col = 0; col < _pL.Pyramid[_pL.Pyramid.Count - 1].numCol; col++)
                {
                    curBitmap = null;
                    // Base-level tile size, which is smaller than the tile size on the last row or
                    // column.
                    Tile t = GetTileSize(row, col);
                    int TileQuality = _jpegQuality;
                    MemoryStream memTile = new MemoryStream();

                    //determine which tile from TilesContent needs to be built here:
                    curTile = col.ToString() + "_" + row.ToString();
                    // Tile keys are "col_row", e.g. column 3 of row 0 is "3_0"; the same key names
                    // the cache file and the zip entry.
                    if (_tC.Tiles.ContainsKey(curTile))
                    {
                        Bitmap blankTile = (Bitmap)_standardBlankTile.Clone();

                        if (_tC.Tiles[curTile].SourceImages.Count == 1)
                        {
                            SourceImage curImage = _tC.Tiles[curTile].SourceImages[0];
                            // The raw file can be used as-is only when a single unresized image
                            // exactly fills the tile with no offsets.
                            if (curImage.ImageHeight == t.Height && curImage.ImageWidth == t.Width && curImage.OffsetSourceX == 0 && curImage.OffsetTargetX == 0 && curImage.OffsetSourceY == 0 && curImage.OffsetTargetY == 0 && curImage.ImageResize == 1)
                            {
                                // Cached file bytes pass through without decoding only for a
                                // non-PNG source with no overlay; a PNG source or an overlay needs
                                // a Bitmap so it can be merged or encoded again below.
                                if (String.IsNullOrEmpty(curImage.PngFilename) && overlays == null)
                                    //if there is only 1 image and it is a jpg and the right size... push it straight into a stream for the zipStream
                                    memTile = _fC.GetFile(curImage.Filename);
                                else
                                    // this converts to a Bitmap so that it can be processed down below
                                    curBitmap = ImageHelper.GetBitmapFromJpegOrPng(curImage, _fC);
                                
                            }
                            else
                                //slow path:
                                curBitmap = ImageHelper.BuildTileFromImages(_tC.Tiles[curTile].SourceImages, _tC.Tiles[curTile].Width, _tC.Tiles[curTile].Height, _fC, _tileSize, blankTile, _bgColor);
                        }
                        else
                            //slow path:
                            curBitmap = ImageHelper.BuildTileFromImages(_tC.Tiles[curTile].SourceImages, _tC.Tiles[curTile].Width, _tC.Tiles[curTile].Height, _fC, _tileSize, blankTile, _bgColor);
                        // Only the clone is disposed; the shared standard tile is kept.
                        blankTile.Dispose();
                    }
                    else
                    {
                        //see if it the tile dimensions are standard and we can just write out a default empty tile                        
                        if (t.Width == _tileSize && t.Height == _tileSize && overlays == null)
                        {
                            // Rewind the shared stream, because the previous copy left it at the
                            // end.
                            _emptyTile.Position = 0;
                            _emptyTile.CopyTo(memTile);
                        }
                        else
                        {
                            //have to build an empty tile to the correct size:
                            TileQuality = 30;//override
                            // Edge-sized or overlaid empty tiles are drawn at t's size and are
                            // later encoded at quality 30 rather than at the configured quality.
                            Bitmap blankTile = (Bitmap)_standardBlankTile.Clone();
                            curBitmap = ImageHelper.CreateBlankTile(t.Width, t.Height, _tileSize, _bgColor, blankTile);
                            blankTile.Dispose();
                        }
                    }
                    //Manipulate Bitmap here for overlays and get mem stream:
                    if (overlays != null)
                    {
                        // With an overlay, every branch above leaves curBitmap set and memTile
                        // empty, so every tile is merged and encoded here.
                        curBitmap = overlays.MergeTileWithOverlay(curBitmap, col, row);
                        memTile = ImageHelper.SaveJpegToMem(curBitmap, TileQuality);//would not write out alpha
                    }
                    else
                    {
                        // Edge tiles narrower or shorter than the tile size are re-encoded so the
                        // image has the edge dimensions; a raw file passed through already has them.
                        if (curBitmap != null && (t.Width != _tileSize || t.Height != _tileSize))
                            memTile = ImageHelper.SaveJpegToMem(curBitmap, TileQuality);
                    }

                    // Full-size tiles built as Bitmaps without an overlay arrive here with an
                    // empty stream and are encoded now; raw files and the pre-encoded empty tile
                    // already have bytes.
                    if (memTile.Length == 0)
                    {
                        memTile = ImageHelper.SaveJpegToMem(curBitmap, TileQuality);
                    }
                    curBitmap?.Dispose();
                    memTile.Position = 0;
                    // The cache copy is what WriteSziRow reads back to build the parent level;
                    // AddFileToZip rewinds the stream itself, so the position left by the cache
                    // write does not matter.
                    _fC.WriteToCache(GetTileCacheFilename(curTile, _pL.Pyramid.Count - 1), memTile);

                    string curpath = Path.Combine(_zipEntryRootPathForTiles, Convert.ToString(_pL.Pyramid.Count - 1), curTile + ".jpeg");
                    _zip.AddFileToZip(curpath, memTile);

                    tiles_done++;
                    // Tiles fill 10 to 100 percent, e.g. 50 of 200 tiles gives 50*100*0.9/200 =
                    // 22.5, truncated to 22, plus 10 = 32.
                    int percent = ((int)((tiles_done * 100.0f * .9) / totalTiles)) + 10;
                    _updateProgress?.Invoke(percent);
                }
                
                //let's buffer an entire sziRow, that is we want to buffer two rows above
                if ((row != 0 && (row - 1) % 2 == 0) || row == (_pL.Pyramid[_pL.Pyramid.Count - 1].numRow - 1))
                {
                    // Runs once both child rows of a parent row are cached: row 1 builds parent
                    // row 0 and row 3 builds parent row 1. A lone last row 4 builds parent row 2
                    // from one child row.
                    WriteSziRow(_pL.Pyramid.Count - 2, row / 2);
                }
            }

            //prepare and write out DZI file for the base level of pyramid:
            string DziXml = GetDziXml(_tileSize, _height, _width);
            // The descriptor sits beside the _files folder, e.g. slide/slide.dzi.
            _zip.AddFileToZip(Path.Combine(Path.GetDirectoryName(_zipEntryRootPathForTiles), Path.GetFileNameWithoutExtension(_sziFilename) + ".dzi"), GenerateStreamFromString(DziXml));
            _zip.CloseAndFinalizeZip();
            
            // Runs after the zip is finalized; files, subfolders and then the temp directory are
            // removed, and any failure is swallowed.
            _fC.DeleteEntireCache();
            try
            {                
                if (Directory.Exists(_tempDir))
                {
                    DirectoryInfo dir = new DirectoryInfo(_tempDir);

                    //iterate through files
                    foreach (FileInfo file in dir.GetFiles())
                    {
                        file.Delete();
                    }

                    //iterate through directories.
                    foreach (DirectoryInfo subDirs in dir.GetDirectories())
                        subDirs.Delete(true);

                    dir.Delete();
                }
            }
            catch (Exception)
            {
                //It is not worth crashing if we can't delete the temp directory
            }
        }

        /// <summary>
        /// Builds one row of level zlToBuild from cached tiles of level zlToBuild+1, each parent
        /// covering up to 2x2 children that are halved and placed in quadrants. Each finished tile
        /// is cached and zipped, and its children are removed from the cache. The method then
        /// recurses to the next coarser level when this row completes a pair or is that level's
        /// last row.
        /// </summary>
        private void WriteSziRow(int zlToBuild, int rowToBuild)
        {

            int numRows = _pL.Pyramid[zlToBuild + 1].numRow;
            int numCols = _pL.Pyramid[zlToBuild + 1].numCol;
            int tileHeight = _tileSize;
            if (rowToBuild == _pL.Pyramid[zlToBuild].numRow - 1)
            {
                // Only the last row may be shorter, e.g. a level 600 high with tile size 256 gives
                // 600 % 256 = 88; an exact multiple gives 0, which means a full tile.
                tileHeight = _pL.Pyramid[zlToBuild].height % _tileSize;
                if (tileHeight == 0)
                {
                    tileHeight = _tileSize;
                }
            }

            int tileWidth = _tileSize;
            for (int col = 0; col < _pL.Pyramid[zlToBuild].numCol; col++)
            {
                string curTile = col.ToString() + "_" + rowToBuild.ToString();

                //look for the tile in the cache and pull it out:
                string curTileCacheName = GetTileCacheFilename(curTile, zlToBuild);
                List<SourceImage> images = new List<SourceImage>();

                // tileWidth starts at full size and changes only on the last column, so it needs
                // no reset per column.
                if (col == _pL.Pyramid[zlToBuild].numCol - 1)
                {
                    tileWidth = _pL.Pyramid[zlToBuild].width % _tileSize;
                    if (tileWidth == 0)
                    {
                        tileWidth = _tileSize;
                    }
                }

                //find the 4 files needed to build the tile above
                int tile2Y = 0;
                // Uses child rows 2r and 2r+1 and columns 2c and 2c+1; children past the child
                // level's edge are skipped, so edge parents may use only one or two children.
                for (int Y = 2 * rowToBuild;  Y < (2 * rowToBuild) + 2; Y++)
                {
                    int tile2X = 0;
                    if (Y <= (numRows - 1))
                    {
                        int currow = _tileSize;
                        // Child tile height, which is shorter on the child level's last row.
                        if (Y == _pL.Pyramid[zlToBuild + 1].numRow - 1)
                        {
                            currow = _pL.Pyramid[zlToBuild + 1].height % _tileSize;
                            if (currow == 0)
                                currow = _tileSize;
                        }
                        for (int X = 2 * (col); X <= (2 * col) + 1; X++)
                        {

                            if (X <= (numCols - 1))
                            {
                                int curCol = _tileSize;
                                if (X == _pL.Pyramid[zlToBuild + 1].numCol - 1)
                                {
                                    curCol = _pL.Pyramid[zlToBuild + 1].width % _tileSize;
                                    if (curCol == 0)
                                        curCol = _tileSize;
                                }
                                // Reads the cache file written by BuildSzi or by an earlier
                                // WriteSziRow call for the finer level.
                                string cacheLocation = GetTileCacheFilename(X + "_" + Y, zlToBuild + 1);

                                // Each child is drawn at half size into its quadrant, e.g. with
                                // tile size 256 the lower-right child goes to offset (128, 128).
                                SourceImage si = new SourceImage()
                                {
                                    Filename = cacheLocation,
                                    CropHeight = currow,
                                    CropWidth = curCol,
                                    ImageHeight = currow,
                                    ImageWidth = curCol,
                                    ImageType = "J",
                                    OffsetSourceX = 0,
                                    OffsetSourceY = 0,
                                    OffsetTargetX = tile2X * _tileSize / 2,
                                    OffsetTargetY = tile2Y * _tileSize / 2,
                                    ImageResize = (Decimal)0.5
                                };
                                images.Add(si);
                                tile2X++;
                            }
                        }
                        tile2Y++;
                    }
                }

                Bitmap blankTile = (Bitmap)_standardBlankTile.Clone();
                // Composes the children onto the background clone at the parent tile's size.
                Bitmap curBitmap = ImageHelper.BuildTileFromImages(images, tileWidth, tileHeight, _fC, _tileSize, blankTile, _bgColor);                
                MemoryStream tileStream = ImageHelper.SaveJpegToMem(curBitmap, _jpegQuality);
                blankTile.Dispose();
                curBitmap.Dispose();
                tileStream.Position = 0;
                // Caching the parent lets the next coarser level read it; its children are deleted
                // only after it is zipped.
                _fC.WriteToCache(curTileCacheName, tileStream);

                string curpath = Path.Combine(_zipEntryRootPathForTiles, Convert.ToString(zlToBuild), curTile + ".jpeg");
                _zip.AddFileToZip(curpath, tileStream);
                _fC.DeleteImagesFromCache(images);
            }
            // Same pairing rule as in BuildSzi, applied to this level's rows; the recursion stops
            // at level 0.
            if (zlToBuild != 0 && (rowToBuild == _pL.Pyramid[zlToBuild].numRow - 1 || (rowToBuild - 1) % 2 == 0 && rowToBuild != 0))
            {
                WriteSziRow(zlToBuild - 1, rowToBuild / 2);
            }
        }

        /// <summary>
        /// Full tile size except on the last row or column, which take the remainder of the content
        /// size, e.g. width 1000 with tile 256 gives 1000 % 256 = 232; a zero remainder means full
        /// size.
        /// </summary>
        private Tile GetTileSize(int row, int col)
        {
            Tile t = new Tile();
            
            
	            if (row == _pL.Pyramid[_pL.Pyramid.Count - 1].numRow - 1)
	            {
	                t.Height = _tC.Height % _tileSize;
	                if (t.Height == 0)
	                {
	                    t.Height = _tileSize;
	                }
	            }
	            else
	                t.Height = _tileSize;
	
	            if (col == _pL.Pyramid[_pL.Pyramid.Count - 1].numCol - 1)
	            {
	                t.Width = _tC.Width % _tileSize;
	                if (t.Width == 0)
	                {
	                    t.Width = _tileSize;
	                }
	            }
	            else
	                t.Width = _tileSize;
	            
	             
            return t;

        }

        /// <summary>
        /// Removes cached tiles without touching the zip.
        /// </summary>
        public void DeleteCache()
        {
            _fC.DeleteEntireCache();
        }

        /// <summary>
        /// Builds an XML properties document with one microns-per-pixel value, "0" by default.
        /// </summary>
        private string GetScanProperties(string micronsPerPixel = "0")
        {
            string s = "<?xml version=\"1.0\"?>" + "<image xmlns = \"http://www.pathozoom.com/SZI\" date=\"2017-10-16\" version=\"1.0\" >" + "<properties>" + "<property>" + "<name>MicronsPerPixel</name>" + "<value>" + micronsPerPixel + "</value>" + "</property>" + "</properties>" + "</image>";
            
            return s;
        }

        private string GetTileCacheFilename(string curTile, int ZoomLevel)
        {
            
            
            // Cache name per level and tile, e.g. level 5 tile "3_0" becomes tile_5_3_0.jpeg;
            // BuildSzi and WriteSziRow rely on this one scheme to find each other's tiles.
            return Path.Combine(_cacheDir, "tile_" + Convert.ToString(ZoomLevel) + "_" + curTile + ".jpeg");

            
            
        }

        public static MemoryStream GenerateStreamFromString(string value)
        {
            // UTF-8 bytes without a byte order mark; null gives an empty stream.
            return new MemoryStream(System.Text.Encoding.UTF8.GetBytes(value ?? ""));
        }

        /// <summary>
        /// Deep Zoom descriptor with JPEG format, zero overlap and only the full-resolution size.
        /// </summary>
        private string GetDziXml(int tilesize, int height, int width)
        {
            //we don't know about dzi for each level of the pyramid
            string DziFile = string.Format("<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + "<Image xmlns=\"http://schemas.microsoft.com/deepzoom/2008\" Format=\"jpeg\" Overlap=\"0\" TileSize=\"" + tilesize.ToString() + "\" >" + 
	            "<Size Height=\"" + height.ToString() + "\"  Width=\"" + width.ToString() + "\" />" + 
	            "</Image>");

            return DziFile;
        }
    }
}
