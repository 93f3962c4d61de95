/*
 * What to do on a zip error: throw, skip, retry, or raise an error event.
 */
namespace Ionic.Zip
{
    public enum ZipErrorAction
    {
        Throw,
        Skip,
        Retry,
        InvokeErrorEvent
    }
}
