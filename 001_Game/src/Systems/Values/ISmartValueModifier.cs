namespace Game.Systems.Values {
    
    /// A modifier that is used to adjust base values for a given entity.
    public interface ISmartValueModifier
    {
        
        /// Apply the modifier for the given entity.
        float Apply(float baseValue, global::Game.Session.Entities.Entity e);
    }
}
