/*
 * Passes when the player's cash, cast to int, is at least value; Explain formats that threshold as
 * money within the localized requirement text.
 */
using Game.Session;
using Game.Services;
using Game.Session.Entities;
using Game.Session.Sim;

namespace Game.Systems.Requirements {
  public class CashRequirement : BaseGameStateRequirement
  {
    public int value;

    public CashRequirement() {
      //no op
    }

    public override bool IsSatisfied(Entity caller) {
      int bux = (int) Game.ctx.sim.player.cash;
      return bux >= value;
    }

    public override RequirementExplanation Explain() {
			return Loc.Get("reqs.cash", "amount", Loc.Money((Money) value));
    }
  }
}
