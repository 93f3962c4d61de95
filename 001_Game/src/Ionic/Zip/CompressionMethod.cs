/*
 * Zip compression method codes: None is 0 and Deflate is 8.
 */
namespace Ionic.Zip
{
    public enum CompressionMethod
    {
        None            = 0,
        Deflate         = 0x08,
    }
}
