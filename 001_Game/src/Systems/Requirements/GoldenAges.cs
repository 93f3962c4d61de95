/*
 * Passes when the golden age with the given id has been activated at least mincount times, one by
 * default. Explain finds that option among the buzz currency settings to show its localized name,
 * and logs an error with empty text for an unknown id.
 */
using Game.Session;
using Game.Services;
using Game.Session.Entities;
using Game.Services.Settings;

namespace Game.Systems.Requirements {
  public class GoldenAges : BaseGameStateRequirement {
    public string id;
    public int mincount = 1;

    public GoldenAges() {
      // nothing
    }

    public override bool IsSatisfied(Entity caller) {
      int count = Game.ctx.sim.goldenage.GetTotalActivations(id);
      return count >= mincount;
    }

    public override RequirementExplanation Explain() {
      GoldenAgeOption opt = Game.serv.globals.settings.currencies.buzz.FindOptionById(id);
      if (opt == null) {
        Logger.Error("Unknown golden age id: "+id);
        return string.Empty;
      } else {
        return Loc.GetPluralized("reqs.goldenage", mincount, "num", mincount, "name", Loc.Get(opt.locname));
      }
    }
  }
}
