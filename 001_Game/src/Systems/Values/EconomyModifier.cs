/*
 * Adds the current economy state to a value, after scaling it by multiplier and passing it through
 * MathUtil.SnapDown with the rounding step. The entity and location overloads ignore their extra
 * arguments, so every path gives the same result.
 */
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Util;

namespace Game.Systems.Values {
public class EconomyModifier : IGameStateModifier, ISmartValueModifier, ILocationBasedModifier, ISatisfactionModifier {
    public float multiplier;
    public float rounding = 10f;

    public EconomyModifier() {}

    public float Apply(float baseValue, Entity e) {
        return Apply(baseValue);
    }

    public float Apply(float baseValue, GridPos pos, EntityTemplate template) {
        return Apply(baseValue);
    }

    public float Apply(float baseValue) {
        float economyState = Game.ctx.sim.economy.economyState;
        float adjusted = this.multiplier * economyState;
        
        // The step is the rounding field, 10 by default, and it acts on the scaled amount, not on
        // the final sum.
        adjusted = MathUtil.SnapDown(adjusted, this.rounding);

        return baseValue + adjusted;
    }

    public SatisfactionReason GetReason() {
        return SatisfactionReason.ReasonEconomy;
    }
}
}
