/*
 * Passes when the consultant upgrade with the given id is active; Explain looks the same id up
 * among the upgrade definitions to show the upgrade's localized name in the requirement text.
 */
using Game.Session;
using Game.Services;
using Game.Session.Entities;
using Game.Session.Sim;
using Game.Services.Settings;

namespace Game.Systems.Requirements {
  public class ConsultantUpgradeRequirement : BaseGameStateRequirement {
    public string id;

    public ConsultantUpgradeRequirement() {
      // nothing
    }

    public override bool IsSatisfied(Entity caller) {
      return Game.ctx.sim.consultants.IsUpgradeActive(id);
    }

    public override RequirementExplanation Explain() {
      // The result is used without a null check, so Explain expects id to name a defined upgrade.
      ConsultantUpgradeDefinition upgrade = Game.ctx.sim.consultants.FindUpgradeById(id);
      string upgradeName = Loc.Get(upgrade.locname);
			return Loc.Get("reqs.consultant", "name", upgradeName);
    }
  }
}
