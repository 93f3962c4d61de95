/*
 * Passes when prestige reaches value, reading current prestige for an entity caller and the
 * prestige watermark for a null caller, so the two kinds of check can give different results;
 * Explain shows the threshold.
 */
using Game.Session;
using Game.Services;
using Game.Session.Entities;
using Game.Session.Sim;

namespace Game.Systems.Requirements {
  public class PrestigeRequirement : BaseGameStateRequirement
  {
    public float value;

    public PrestigeRequirement() {
      //no op
    }

    public override bool IsSatisfied(Entity caller) {
      float prestige = (caller != null) ? Game.ctx.sim.prestige.GetPrestigeCurrent() : Game.ctx.sim.prestige.GetPrestigeWatermark();
      return prestige >= value;
    }

    public override RequirementExplanation Explain() {
			return Loc.Get("reqs.prestige", "value", value.ToString());
    }
  }
}
