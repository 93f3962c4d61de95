/*
 * Satisfaction modifier that adds the average current happiness of a workplace's workers, times
 * multiplier, to a value. Each worker id is resolved to an entity, and only initialized peeps
 * whose work id still points back at this entity are sampled into a static buffer shared by all
 * instances.
 */
using System.Collections.Generic;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Util;

namespace Game.Systems.Values {
public class EmployeeHappinessModifier : ISmartValueModifier, ISatisfactionModifier {
    public bool onlyunhappy;
    public float multiplier = 1f;

    public EmployeeHappinessModifier() {}

    public float Apply(float baseValue, Entity e) {
        // A missing workplace component only logs a warning; the workplace data is still read.
        if (e.components.workplace == null) {
            Logger.Warning("Missing workplace component in " + e.GetUniqueName());
        }

        float delta = 0f;
        if (e.data.workplace != null && e.data.workplace.workers != null) {
            _tmp.Clear();
            var workers = e.data.workplace.workers;
            for (int i = 0, count = workers.Count; i < count; ++i) {
                var worker = workers[i];
                var workerEntity = Game.ctx.entityman.Find(worker.id);
                if (workerEntity != null && workerEntity.initialized && workerEntity.data.peep != null) {
                    if (workerEntity.data.peep.workid == e.id) {
                        _tmp.Add(workerEntity.data.peep.happiness.current);
                    }
                }
            }

            // With no matching workers the average is null and the delta becomes 0.
            delta = ListUtil.Average(_tmp) ?? 0f;
        }

        // With onlyunhappy set, an average at or above the HappinessOk constant adds nothing.
        if (this.onlyunhappy && delta >= PeepConstants.HappinessOk) {
            delta = 0f;
        }

        return baseValue + delta * multiplier;
    }

    public SatisfactionReason GetReason() {
        return SatisfactionReason.ReasonWorkers;
    }

    private static List<float> _tmp = new List<float>(20);
}
}
