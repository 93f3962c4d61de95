/*
 * Scales and offsets a value while a golden age is active, and otherwise returns it unchanged; the
 * entity and location overloads ignore their extra arguments.
 */
using Game.Session.Board;
using Game.Session.Entities.Config;

namespace Game.Systems.Values {
public class GoldenAgeModifier : IGameStateModifier,
    ISmartValueModifier,
    ILocationBasedModifier,
    ISatisfactionModifier {
    public string id;
    public bool anyid;
    public float delta;
    public float multiplier = 1f;

    public GoldenAgeModifier() {}

    public float Apply(float baseValue, Session.Entities.Entity e) {
        return Apply(baseValue);
    }

    public float Apply(float baseValue, GridPos pos, EntityTemplate template) {
        return Apply(baseValue);
    }

    public float Apply(float baseValue) {
        string activeage = Game.ctx.sim.goldenage.GetActiveAgeIdOrNull();
        // With anyid set any active age applies; otherwise only the age whose id equals id does.
        // With id null and anyid false, it applies when no age is active, since both sides are
        // null.
        bool isapply = this.anyid ? activeage != null : activeage == this.id;
        if (isapply) {
            return baseValue * this.multiplier + this.delta;
        } else {
            return baseValue;
        }
    }

    public SatisfactionReason GetReason() {
        return SatisfactionReason.ReasonGoldenAge;
    }
}
}
