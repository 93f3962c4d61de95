/*
 * Visual effect kinds: smoke for broken or build states, and construction sparks.
 */
namespace Game.Session.Entities.Components {
    public enum VfxType
    {
        None,
        BrokenSmoke,
        BuildSmoke,
        ConstructionSparks,
    }
}
