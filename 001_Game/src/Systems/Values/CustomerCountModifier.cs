/*
 * Satisfaction modifier that adds value when an entity's customer count falls short of required.
 */
using System;
using Game.Session.Entities;

namespace Game.Systems.Values {
public class CustomerCountModifier : ISmartValueModifier, ISatisfactionModifier {
    public int required;
    public float value;

    public CustomerCountModifier() {}

    public float Apply(float baseValue, Entity e) {
        // The larger of yesterday's and today's counts is used: with required 5, counts 3 and 6
        // give 6 and no change.
        int customers = Math.Max(e.data.service.yesterday.customers, e.data.service.today.customers);
        if (customers < required) {
            return baseValue + value;
        } else {
            return baseValue;
        }
    }

    public SatisfactionReason GetReason() {
        return SatisfactionReason.ReasonCustomerCount;
    }
}
}
