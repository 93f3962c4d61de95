/*
 * When the current scenario matches tags, passes only if every nested requirement passes; when it
 * doesn't, the result is fixed by otherwise. Explain is hidden while satisfied; otherwise it
 * returns the first failing nested requirement's explanation, falling back to the not-in-scenario
 * text.
 */
using Game.Session;
using Game.Services;
using Game.Session.Entities;

namespace Game.Systems.Requirements {
  public class ScenarioMetaRequirement : BaseGameStateRequirement {
    public enum ResultType {
      Fail,
      Pass
    }

    public TagList tags;
    public ResultType otherwise;
    public GameStateRequirements reqs = new GameStateRequirements();

    public ScenarioMetaRequirement() {
      // nothing
    }

    public override bool IsSatisfied(Entity caller) {
      bool didmatch = Game.serv.scenarios.DoesCurrentScenarioMatchTags(tags);
      if (didmatch) {
        // Nested checks receive no caller, whatever caller this check was given.
        return reqs.AllSatisfied();
      } else {
        return otherwise == ResultType.Pass;
      }
    }

    public override RequirementExplanation Explain() {
      bool didpass = IsSatisfied(null);
      if (didpass) {
        return new RequirementExplanation("?", false);
      }
      for (int i = 0; i < reqs.Count; ++i) {
        IGameStateRequirement req = reqs[i];
        if (!req.IsSatisfied(null)) {
          return req.Explain();
        }
      }
      return new RequirementExplanation(
        Loc.Get("reqs.notinscenario"),
        true
      );
    }
  }
}
