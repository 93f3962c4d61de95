/*
 * Passes when the named score reaches minscore. Explain shows the rating's own requirement key
 * from the economy settings, visible only while unmet.
 */
using Game.Session;
using Game.Services;
using Game.Session.Entities;
using Game.Services.Settings;
using Game.Session.Sim;

namespace Game.Systems.Requirements {
  public class ScoreRequirement : BaseGameStateRequirement
  {
    public string name;
    public float minscore;

    public ScoreRequirement() {
      //no op
    }

    public override bool IsSatisfied(Entity caller) {
      float score = Game.ctx.sim.biz.score.GetScore(name);
      return score >= minscore;
    }

    public override RequirementExplanation Explain() {
      bool meetsReq = IsSatisfied(null);
      RatingsDefinition rdef = Game.serv.globals.settings.economy.FindRatingOrNull(name);
      if (rdef != null) {
        return new RequirementExplanation(
            Loc.Get(rdef.reqkey),
            !meetsReq
        );
      } 
      else {
        // An unknown rating name is logged and explained as "?".
        Logger.Error("Unknown name in score-requirement: "+name);
        // The string converts implicitly, so this fallback is a visible explanation.
        return "?";
      }
    }
  }
}
