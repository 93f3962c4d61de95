/*
 * Satisfaction modifier that raises a value when rent is below the fair market rate and lowers it
 * when above.
 */
using System;
using Game.Session.Entities;
using Game.Session.Sim;
using Game.Util;

namespace Game.Systems.Values {
public class RentDealModifier : ISmartValueModifier, ISatisfactionModifier {

    public float threshold = .1f;
    public float multiplier = 1f;

    public RentDealModifier() {}

    public float Apply(float baseValue, Entity e) {
        var contractual = e.components.unit.GetRentContractualActuallyPaid();
        var fairmarket = e.components.unit.GetRentFairMarketRate();
        // A zero fair rate gives no change. Contractual 80 against fair 100 gives -0.2, clamped to
        // [-1, 1], then negated to +0.2 times multiplier; gaps under threshold, 0.1 by default,
        // give 0.
        float delta = fairmarket != (Money)0 ? (float)contractual / (float)fairmarket - 1 : 0f;
        delta = MathUtil.Clamp(delta, -1f, 1f);
        float result = Math.Abs(delta) < this.threshold ? 0f : delta * -1f * this.multiplier;
        return baseValue + result;
    }

    public SatisfactionReason GetReason() {
        return SatisfactionReason.ReasonRent;
    }
}
}
