/*
 * Default is an alias of Never, both 0; AsNecessary is 1 and Always is 2.
 */
namespace Ionic.Zip
{
    public enum ZipOption
    {
        Default = Never,
        Never = 0,
        AsNecessary = 1,
        Always
    }
}
