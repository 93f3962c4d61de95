/*
 * Progress states of a compression block, from NeedMore at 0 to FinishDone at 3.
 */
namespace Ionic.Zlib
{
    internal enum BlockState
    {
        NeedMore = 0,
        BlockDone,
        FinishStarted,
        FinishDone,
    }
}
