using System;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Session.Sim;

namespace Game.Session.Entities.Components {
    /// <summary>
    /// Keeps a workplace staffed up to its configured worker count, hiring or firing at most one
    /// worker per throttled update.
    /// </summary>
    public class WorkplaceComponent : ThrottledComponent {
        public WorkplaceConfig config { get { return _baseConfig as WorkplaceConfig; } }
        public WorkplaceData data { get { return _entity.data.workplace; } }

        public WorkplaceComponent()
        {
        }

        public override void OnAfterEntityAdded(bool loaded)
        {
            base.OnAfterEntityAdded(loaded);
            // Staffing is checked at most about once a second, so it changes gradually rather than
            // all at once.
            _minUpdateDeltaSeconds = 1f;
        }

        public override void OnBeforeEntityRemoved(bool shutdown)
        {
            base.OnBeforeEntityRemoved(shutdown);
            // fire all staff.
            foreach (var worker in data.workers) {
                // During shutdown the second argument is false; otherwise it is true, the same
                // value used when despawning surplus staff.
                Game.ctx.sim.peeps.FireWorker(worker, !shutdown);
            }
            // The list is cleared after the loop, because removing items while iterating with
            // foreach would throw.
            data.workers.Clear();
        }

        protected override void UpdateThrottled(float dt)
        {
            // do not spawn workers until the entity is enabled.
            if (!entity.enabled) {
                return;
            }
            // do not do anything if the building needs to be built
            if (entity.components.placement.NeedsToBeBuilt()) {
                return;
            }
            // how many workers will the building have at full employment?
            var maxWorkers = config.GetWorkerCount();
            // destroy workers if there are too many
            if (data.workers.Count > maxWorkers && config.autodespawn) {
                // Only the newest worker is removed each update, so an overstaffed building
                // shrinks by one per second, and only if autodespawn is set.
                var worker
                    = data.workers[data.workers.Count - 1];
                data.workers.RemoveAt(data.workers.Count - 1);
                Game.ctx.sim.peeps.FireWorker(worker, true);
            }
            // spawn workers if there are too few
            if (data.workers.Count < maxWorkers) {
                SpawnOneWorker();
            }
        }

        public void SpawnOneWorker()
        {
            // The new worker's index equals its slot in the list, so indices stay 0..n-1 as long
            // as removals come only from the end.
            var index = data.workers.Count;
            Entity worker = Game.ctx.sim.peeps.SpawnWorker(entity, index);
            var instance = Game.ctx.sim.peeps.MakeWorkerData(worker, entity, null);
            data.workers.Add(instance);
        }

        public bool IsDuringBusinessHoursNow()
        {
            var hour = Game.ctx.clock.currentHourOfDayF;
            return config.workhours.InsideInterval(hour);
        }
    }
}
