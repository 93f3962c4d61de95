/*
 * With result Pass it passes when the current scenario matches tags; with Fail it passes only when
 * the scenario doesn't match. Explain always uses the not-in-scenario text, visible only while
 * unsatisfied.
 */
using Game.Session;
using Game.Services;
using Game.Session.Entities;

namespace Game.Systems.Requirements {
  public class ScenarioRequirement : BaseGameStateRequirement {
    public enum ResultType {
      Fail,
      Pass
    }

    public ResultType result;
    public TagList tags;

    public ScenarioRequirement() {
      // nothing
    }

    public override bool IsSatisfied(Entity caller) {
      bool didmatch = Game.serv.scenarios.DoesCurrentScenarioMatchTags(tags);
      return result != ResultType.Pass ? !didmatch : didmatch;
    }

    public override RequirementExplanation Explain() {
      return new RequirementExplanation(
        Loc.Get("reqs.notinscenario"),
        !this.IsSatisfied(null)
      );
    }
  }
}
