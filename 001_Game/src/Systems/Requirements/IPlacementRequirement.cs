/*
 * A requirement checked at placement time, given the template, the target grid cell and the root
 * position.
 */
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Config;

namespace Game.Systems.Requirements {
    public interface IPlacementRequirement : IRequirement {
        // Checks if an entity can be placed while this requirement
        // is still satisfied.
        bool CanPlace(EntityTemplate template, GridCell cell, GridPos root);
    }
}
