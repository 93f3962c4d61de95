/*
 * A requirement that decides whether another unit of a given template may be added.
 */
using Game.Session.Entities.Config;

namespace Game.Systems.Requirements {
    public interface IUnitRequirement : IRequirement {
        // Checks if a unit of the given template can be added without
        // violating this requirement.
        bool CanAddUnit(EntityTemplate template);
    }
}
