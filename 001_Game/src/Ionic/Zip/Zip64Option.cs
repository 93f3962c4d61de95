/*
 * Zip64 use policy: Default equals Never at 0, AsNecessary is 1 and Always is 2.
 */
namespace Ionic.Zip
{
    public enum Zip64Option
    {
        Default = Never,
        Never = 0,
        AsNecessary,
        Always
    }
}
