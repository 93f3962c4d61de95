/*
 * A requirement checked against a calling entity, which also gives a satisfaction offset for when
 * it fails.
 */
using Game.Session.Entities;

namespace Game.Systems.Requirements {
    
    public interface IGameStateRequirement : IRequirement {
        
        // Evaluates if the game requirement is satisfied for the caller.
        bool IsSatisfied(Entity caller);
        float SatisfactionOffsetOnFailure();
    }
}
