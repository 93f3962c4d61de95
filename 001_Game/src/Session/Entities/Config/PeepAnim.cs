/*
 * Animation states for people, with right, left, front or back variants for standing, walking,
 * working, stairs, delivering and escalators; PeepDefault is zero.
 */
namespace Game.Session.Entities.Config {
    public enum PeepAnim
    {
        PeepDefault,
        PeepStandR,
        PeepStandL,
        PeepWalkR,
        PeepWalkL,
        PeepEat,
        PeepWorkR,
        PeepWorkL,
        PeepWorkF,
        PeepUnhappy,
        PeepWarning,
        PeepDoTask,
        PeepShop,
        PeepWorkB,
        PeepStairsR,
        PeepStairsL,
        PeepDeliverR,
        PeepDeliverL,
        PeepDeliverStairsR,
        PeepDeliverStairsL,
        PeepEscalatorR,
        PeepEscalatorL
    }
}
