/*
 * A null caller, which the code treats as a UI check, passes only when dock bays are available;
 * any entity caller always passes, whatever the bays' state.
 */
using Game.Session;
using Game.Services;
using Game.Session.Entities;

namespace Game.Systems.Requirements {
  public class DockBayRequirement : BaseGameStateRequirement {
    public DockBayRequirement() {
      // nothing
    }

    public override bool IsSatisfied(Entity caller) {
      bool checkingUi = (caller == null);
      return !checkingUi || Game.ctx.sim.biz.docks.areBaysAvailable;
    }

    public override RequirementExplanation Explain() {
      return Loc.Get("reqs.dockbay");
    }
  }
}
