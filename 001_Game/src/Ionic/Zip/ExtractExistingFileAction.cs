/*
 * What extraction does when the target file already exists; Throw is the zero default.
 */
namespace Ionic.Zip
{
    public enum ExtractExistingFileAction
    {
        Throw,
        OverwriteSilently,
        DoNotOverwrite,
        InvokeExtractProgressEvent,
    }
}
