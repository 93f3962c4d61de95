/*
 * Waits for the duration of the agent's current support task and then stops with success. The wait
 * is halved when a matching consultant upgrade is active, and a missing task fails the action at
 * once.
 */
using Game.Session;
using Game.Session.Sim;
using Game.Session.Entities;
using Game.Session.Entities.Components;
using Game.Session.Entities.Data;
using MideTra.Math;

namespace Game.AI.Actions
{
    public class ActionPauseForTask : GameAction
    {
        float _startTime;
        float _endTime;

        public ActionPauseForTask() {}

        public override GameAction Clone()
        {
            return new ActionPauseForTask();
        }

        internal override void OnStarted()
        {
            base.OnStarted();

            SupportTask task = context.agent.components.peep.GetTaskUnsafe();
            if (task == null)
            {
                Logger.Warning("Can't finish missing task for " + this.context.agent.GetUniqueName());
                Stop(false);
                return;
            }

            float durationsimsec = task.durationsec;
            ConsultantManager cons = Game.ctx.sim.consultants;
            // Each named upgrade covers one task category, building or service. Either one halves
            // the time, e.g. 120 seconds becomes 60; both together still halve it only once.
            bool halveServiceTimeBuildings = task.isCategoryBuilding && cons.IsUpgradeActive("cons-c-4");
            bool halveServiceTimeServices = task.isCategoryService && cons.IsUpgradeActive("cons-c-5");
            if (halveServiceTimeBuildings || halveServiceTimeServices)
                durationsimsec = durationsimsec / 2f;
            
            _startTime = Game.ctx.clock.elapsedSimSeconds;
            _endTime = _startTime + durationsimsec;
        }

        internal override void OnUpdate()
        {
            base.OnUpdate();
            float now = Game.ctx.clock.elapsedSimSeconds;
            if (now >= _endTime)
            {
                Stop(true);
            }
        }
    }
}
