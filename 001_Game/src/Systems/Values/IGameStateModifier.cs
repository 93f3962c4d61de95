/*
 * Adjusts a base value from game state alone, with no entity argument.
 */
using Game.Session.Entities;

namespace Game.Systems.Values {
    
    public interface IGameStateModifier
    {
        /// Apply the modifier to the given base value.
        float Apply(float baseValue);
    }
}
