/*
 * Passes when any medal of the given scenario has been achieved globally; an unknown scenario id
 * gives a null definition, which fails.
 */
using Game.Session;
using Game.Services;
using Game.Session.Entities;

namespace Game.Systems.Requirements {
  public class MedalsAchievedRequirement : BaseGameStateRequirement {
    public string scenarioid;

    public MedalsAchievedRequirement() {
      // nothing
    }

    public override bool IsSatisfied(Entity caller) {
      var def = Game.serv.scenarios.GetScenarioDefinition(scenarioid);
      return WasAnyMedalAchieved(def);
    }

    /// <summary>
    /// The explanation is always visible and shows "?" as the name when the scenario is unknown.
    /// </summary>
    public override RequirementExplanation Explain() {
      var def = Game.serv.scenarios.GetScenarioDefinition(scenarioid);
      string scenarioname = (def == null ? "?" : Loc.Get(def.locname));
			return new RequirementExplanation(
				Loc.Get("reqs.needmedals", "name", scenarioname),
				true);
    }

    private bool WasAnyMedalAchieved(global::Game.Services.ScenarioDefinition def) {
      if (def != null) {
        var medallist = def.medals;
        // Stops at the first medal achieved, so later medals are not queried.
        for (int j = 0, jc = medallist.Count; j < jc; ++j) {
          var md = medallist[j];
          if (Game.serv.scenarios.GetGlobalMedalAchieved(md)) {
            return true;
          }
        }
      }
      return false;
    }
  }
}
