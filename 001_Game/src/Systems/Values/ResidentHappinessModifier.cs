/*
 * Satisfaction modifier that adds the average current happiness of a residence's residents, times
 * multiplier, to a value. Only initialized peeps whose home id still points back at this entity
 * are sampled, into a static buffer shared by all instances and cleared on each call.
 */
using System.Collections.Generic;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Util;

namespace Game.Systems.Values {
public class ResidentHappinessModifier : ISmartValueModifier, ISatisfactionModifier {
    public bool onlyunhappy;
    public float multiplier = 1f;

    public ResidentHappinessModifier() {}

    public float Apply(float baseValue, Entity e) {
        // A missing residence component only logs a warning; the residence data is still read.
        if (e.components.residence == null) {
            Logger.Warning("Missing residence component in " + e.GetUniqueName());
        }

        float delta = 0f;
        if (e.data.residence != null && e.data.residence.residents != null && e.data.residence.residents.peeps != null) {
            _tmp.Clear();
            var residents = e.data.residence.residents.peeps;
            for (int i = 0, count = residents.Count; i < count; ++i) {
                int rid = residents[i].id;
                // An id of 0 is skipped without a lookup.
                if (rid != 0) {
                    var residentEntity = Game.ctx.entityman.Find(rid);
                    if (residentEntity != null && residentEntity.initialized && residentEntity.data.peep != null) {
                        if (residentEntity.data.peep.homeid == e.id) {
							_tmp.Add(residentEntity.data.peep.happiness.current);
						}
                    }
                }
            }

            // With no sampled residents the average is null and the delta becomes 0.
            delta = ListUtil.Average(_tmp) ?? 0f;
        }

        // With onlyunhappy set, an average at or above the HappinessOk constant adds nothing.
        if (this.onlyunhappy && delta >= PeepConstants.HappinessOk) {
            delta = 0f;
        }

        return baseValue + delta * multiplier;
    }

    public SatisfactionReason GetReason() {
        return SatisfactionReason.ReasonResidents;
    }

    private static List<float> _tmp = new List<float>(20);
}
}
