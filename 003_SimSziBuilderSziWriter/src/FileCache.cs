using SimSziBuilder.Models;
using System.Collections.Generic;
using System.IO;

namespace SimSziBuilder.SziWriter
{
    /// <summary>
    /// Keeps tiles on disk in the cache folder between the levels of the pyramid; files are read
    /// whole into memory, so none stays open.
    /// </summary>
    public class FileCache
    {
        private readonly string _cacheDir;

        public FileCache(string cacheDir)
        {
            _cacheDir = cacheDir;
        }

        public MemoryStream GetFile(string path)
        {
            return new MemoryStream(File.ReadAllBytes(path));
        }

        public void WriteToCache(string path, MemoryStream stream)
        {
            File.WriteAllBytes(path, stream.ToArray());
        }

        public void DeleteImagesFromCache(List<SourceImage> images)
        {
            foreach (var image in images)
                File.Delete(image.Filename);
        }

        public void DeleteEntireCache()
        {
            if (!Directory.Exists(_cacheDir))
                return;
            foreach (var file in Directory.GetFiles(_cacheDir))
                File.Delete(file);
        }
    }
}
