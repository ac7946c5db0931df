/*
 * Writes a zip of uncompressed stored entries from in-memory streams. The constructor creates the
 * output file, each AddFileToZip call adds one entry, and CloseAndFinalizeZip must come last to
 * finish the archive and release the file.
 */
using System;

using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using System.IO;

namespace SimSziBuilder.SziWriter
{
    public class ZipWriter
    {
        private string _sziFilename;

        private ZipOutputStream _zipStream;

        private FileStream _fsOut;

        public ZipWriter(string filename)
        {
            _sziFilename = filename;
            _fsOut = File.Create(_sziFilename);
            _zipStream = new ZipOutputStream(_fsOut);
            _zipStream.SetLevel(0);
        }

        public void AddFileToZip(string filenameInZip, MemoryStream memTile)
        {
            // Rewinding here lets callers pass a stream at any position.
            memTile.Position = 0;

            DateTime curFiletime = DateTime.Now;

            string nameInZip = filenameInZip;
            // CleanName turns the path into zip entry form.
            nameInZip = ZipEntry.CleanName(nameInZip);
            ZipEntry entry = new ZipEntry(nameInZip)
            {
                DateTime = curFiletime,
                CompressionMethod = CompressionMethod.Stored,
                Size = memTile.Length
            };
            
                        
            _zipStream.PutNextEntry(entry);

            StreamUtils.Copy(memTile, _zipStream, new byte[4096]);                      
            _zipStream.CloseEntry();
            
        }
        
        public void CloseAndFinalizeZip()
        {
            // With the zip stream owning the file, Close writes the central directory and then
            // closes the file too.
            _zipStream.IsStreamOwner = true;
            _zipStream.Close();
            _fsOut.Close();
            _fsOut.Dispose();
        }
    }
}
