/*
 * Scales and offsets a value depending on whether the current scenario matches tags; the entity
 * and location overloads ignore their extra arguments.
 */
using Game.Session.Board;
using Game.Session.Entities.Config;

namespace Game.Systems.Values {
public class ScenarioModifier : IGameStateModifier, ISmartValueModifier, ILocationBasedModifier {
    public enum ResultType {
        Fail,
        Pass,
    }

    public ResultType when;
    public TagList tags;
    public float delta;
    public float multiplier = 1f;

    public ScenarioModifier() {}

    public float Apply(float baseValue, Session.Entities.Entity e) {
        return Apply(baseValue);
    }

    public float Apply(float baseValue, GridPos pos, EntityTemplate template) {
        return Apply(baseValue);
    }

    public float Apply(float baseValue) {
        bool matched = Game.serv.scenarios.DoesCurrentScenarioMatchTags(this.tags);
        bool test = this.when == ResultType.Pass;
        // Pass applies the change on a match and Fail on a mismatch; with Fail and a matching
        // scenario, the base value comes back unchanged.
        bool isapply = (matched == test);
        if (isapply) {
            return baseValue * this.multiplier + this.delta;
        } else {
            return baseValue;
        }
    }
}
}
