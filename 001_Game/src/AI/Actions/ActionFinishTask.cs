/*
 * Closes the support task claimed by the agent and reports whether it succeeded, then stops with
 * success.
 */
using System;
using Game.Session;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Components;
using Game.Session.Sim;
using MideTra.Math;

namespace Game.AI.Actions
{
    public class ActionFinishTask : GameAction
    {
        public bool success;

        public ActionFinishTask() {}

        public override GameAction Clone() {
            ActionFinishTask c = new ActionFinishTask();
            c.success = success;
            return c;
        }

        internal override void OnStarted()
        {
            base.OnStarted();

            // With no assigned task there is nothing to finish, so the action logs the agent and
            // stops as failed before touching the support system.
            if (!Game.ctx.sim.support.HasAssignedTask(this.context.agent.id)) {
                Logger.Log("Can't finish missing task for " + this.context.agent.GetUniqueName());
                Stop(false);
                return;
            }

            // Stays false on success; it is only worked out for a failed task.
            bool isTargetRangeAvailable = false;

            // On failure, checks whether the task's target entity still sits inside a navigable
            // range, and passes that to FinishClaimedTask. A missing target entity or no
            // containing range leaves it false.
            if (!success) {
                SupportTask task = Game.ctx.sim.support.GetAssignedTaskUnsafe(this.context.agent.id);
                Entity targetEnt = Game.ctx.entityman.Find(task.targetid);
                if (targetEnt != null) {
                    Session.Board.Range targetrange = Game.ctx.board.nav.ranges.FindRangeThatContains(RangeType.Nav, targetEnt.data.placement.gridpos);
                    isTargetRangeAvailable = (targetrange != null);
                }
            }

            Game.ctx.sim.support.FinishClaimedTask(this.context.agent, success, isTargetRangeAvailable);
            Stop(true);
        }
    }
}
