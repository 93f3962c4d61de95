/*
 * Satisfaction modifier that adds value while an entity's service is overloaded, and otherwise
 * returns the value unchanged.
 */
using Game.Session;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Session.Entities.Components;
using Game.Session.Sim;
using UnityEngine;

namespace Game.Systems.Values {
public class ServiceOverloadedModifier : ISmartValueModifier, ISatisfactionModifier {

    public float value;

    public ServiceOverloadedModifier() {}

    public float Apply(float baseValue, Entity e) {
        // The overload check is made for the single support task type that this entity's service
        // config provides.
        SupportTaskType taskType = Game.ctx.sim.support.FindSingleSupportTaskProvidedByService(e.config);
        
        bool isoverloaded = ServiceComponent.IsServiceOverloaded(e, taskType);
        if (isoverloaded) {
            return baseValue + value;
        } else {
            return baseValue;
        }
    }

    public SatisfactionReason GetReason() {
        return SatisfactionReason.ReasonServiceOverloaded;
    }
}
}
