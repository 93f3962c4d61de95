/*
 * Selects one of a file's three timestamps: atime, mtime or ctime.
 */
namespace Ionic
{
    internal enum WhichTime
    {
        atime,
        mtime,
        ctime
    }
}
