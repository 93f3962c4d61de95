/*
 * Satisfaction modifier that penalizes a built unit lacking the utility given by type; units still
 * to be built, and units that have it, keep the base value. GetReason maps each utility type to
 * its reason and IsPositive always reports false, so explanations treat it as negative.
 */
using System;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Components;

namespace Game.Systems.Values {
public class UtilitiesModifier : ISmartValueModifier, ISatisfactionModifier, IMoveInExplanationProvider {
    public RangeType type;
    public float value;

    public UtilitiesModifier() {}

    public float Apply(float baseValue, Entity e) {
        if (e.components.placement.NeedsToBeBuilt()) {
            // Unbuilt units shouldn't penalize satisfaction for missing utilities
            return baseValue;
        } else {
            if (e.components.unit.HasNeededUtility(this.type)) {
                return baseValue;
            } else {
                // A missing utility caps the base at 0 before adding value, so positive
                // satisfaction can't offset the penalty: base 5 with value -3 gives -3, base -2
                // gives -5.
                return Math.Min(baseValue, 0f) + this.value;
            }
        }
    }


    public SatisfactionReason GetReason() {
        switch (type) {
            case RangeType.UtilWater: return SatisfactionReason.ReasonUtilsWater;
            case RangeType.UtilGas: return SatisfactionReason.ReasonUtilsGas;
            case RangeType.UtilPower: return SatisfactionReason.ReasonUtilsPower;
            case RangeType.UtilPhone: return SatisfactionReason.ReasonUtilsPhone;
            case RangeType.UtilCable: return SatisfactionReason.ReasonUtilsCable;
            default:
                Logger.Warning("Unexpected modifier type: " + type);
                return SatisfactionReason.ReasonNone;
        }
    }

    public bool IsPositive() {
        return false;
    }
}
}
