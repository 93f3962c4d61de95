/*
 * Extracts every entry of an in-memory zip archive with DotNetZip into one stream and reads the
 * result back as a single string.
 */
using Ionic.Zip;
using System.IO;
using UnityEngine;

namespace Game.Util
{
    public static class ZipUtil
    {
        static void DecompressZipFileContents(byte[] bytes, Stream outstream)
        {
            using (var inputstream = new MemoryStream(bytes))
            using (var zip = ZipFile.Read(inputstream))
            {
                // Every entry is written to the same output stream in archive order, so an archive
                // with several entries yields their contents joined end to end.
                foreach (ZipEntry e in zip)
                {
                    e.Extract(outstream);
                }
            }
        }

        public static string ReadZipContentsAsString(byte[] bytes)
        {
            string json = null;
            using (var outputstream = new MemoryStream())
            {
                DecompressZipFileContents(bytes, outputstream);

                // Rewind the stream so that the read operation will start from the beginning.
                outputstream.Position = 0;
                using (StreamReader reader = new StreamReader(outputstream))
                {
                    // StreamReader detects the encoding from a byte order mark and otherwise reads
                    // UTF-8. Disposing the reader also disposes the memory stream.
                    json = reader.ReadToEnd();
                }
            }
            return json;
        }
    }
}
