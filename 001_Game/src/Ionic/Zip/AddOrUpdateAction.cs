/*
 * Whether adding an entry may also update an existing one; AddOnly is 0.
 */
namespace Ionic.Zip
{
    internal enum AddOrUpdateAction
    {
        AddOnly = 0,
        AddOrUpdate
    }
}
