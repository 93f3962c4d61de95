/*
 * Ways to join two conditions: NONE, AND, OR or XOR.
 */
namespace Ionic
{
    internal enum LogicalConjunction
    {
        NONE,
        AND,
        OR,
        XOR
    }
}
