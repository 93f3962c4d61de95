/*
 * Callbacks for zip entries: one writes an entry's content to a stream, one opens an entry's
 * stream, one closes it, and one picks a compression level for each file.
 */
using System.IO;
using Ionic.Zlib;

namespace Ionic.Zip
{
    public delegate void WriteDelegate(string entryName, Stream stream);

    public delegate Stream OpenDelegate(string entryName);

    public delegate void CloseDelegate(string entryName, Stream stream);

    public delegate CompressionLevel SetCompressionCallback(string localFileName, string fileNameInArchive);
}
