/*
 * Passes only when a real pack id is set and the platform handler reports that pack installed, so
 * PackID.None always fails; Explain returns empty, hidden text.
 */
using Game.Services;
using Game.Session.Entities;
using Game.Services.Platform;

namespace Game.Systems.Requirements {
  public class PackRequirement : BaseGameStateRequirement
  {
    public PackID id;

    public PackRequirement() {
      // nothing
    }

    public override bool IsSatisfied(Entity caller) {
      return id != PackID.None && Game.serv.platform.handler.IsPackInstalled(id);
    }

    public override RequirementExplanation Explain() {
      return new RequirementExplanation(string.Empty, false);
    }
  }
}
