/*
 * Satisfaction modifier that adds grime times multiplier once grime exceeds threshold; with
 * threshold 0.5, grime 0.5 adds nothing and 0.6 adds 0.6 times multiplier.
 */
using Game.Session.Entities;
using Game.Session.Entities.Config;

namespace Game.Systems.Values {
public class GrimeModifier : ISmartValueModifier, ISatisfactionModifier {
    public float multiplier;
    public float threshold;

    public GrimeModifier() {}

    public float Apply(float baseValue, Entity e) {
        if (e.data.unit.grime > this.threshold) {
            return baseValue + this.multiplier * e.data.unit.grime;
        } else {
            return baseValue;
        }
    }

    public SatisfactionReason GetReason() {
        return SatisfactionReason.ReasonGrime;
    }
}
}
