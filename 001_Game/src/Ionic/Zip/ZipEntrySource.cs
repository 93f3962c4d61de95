/*
 * Where a zip entry's data comes from; None is zero.
 */
namespace Ionic.Zip
{
    public enum ZipEntrySource
    {
        None,
        FileSystem,
        Stream,
        ZipFile,
        WriteDelegate,
        JitStream,
        ZipOutputStream,
    }
}
