/*
 * Base of all requirements: each one can explain itself as a RequirementExplanation.
 */
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Util;

namespace Game.Systems.Requirements {
    public interface IRequirement
    {
        /// Explains the requirement.
        RequirementExplanation Explain();
    }
}
