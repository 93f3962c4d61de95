/*
 * Satisfaction modifier that adds an entity's profitability fraction times multiplier, but only
 * once the unit is at least minagedays old.
 */
using Game.Session.Entities;

namespace Game.Systems.Values {
public class ProfitPercentModifier : ISmartValueModifier, ISatisfactionModifier {
    public float multiplier = 1f;
    public float minagedays = 2f;

    public ProfitPercentModifier() {}

    public float Apply(float baseValue, Entity e) {
        float age = e.data.unit.GetUnitAgeInDays();
        float result = 0f;
        // With the default minagedays of 2, a unit 1.5 days old adds nothing.
        if (age >= this.minagedays) {
            float profitPercent = e.components.service.CalculateProfitabilityFraction();
            result = profitPercent * this.multiplier;
        }
        return baseValue + result;
    }

    public SatisfactionReason GetReason() {
        return SatisfactionReason.ReasonProfitPercent;
    }
}
}
