/*
 * Works out where the agent should go next and writes it into the script context as a target
 * entity id, a target grid position, or both. OnStarted first clears both values, then fills them
 * according to type: CurrentUnit sets only the id; LobbyEntrance, BoardExit and Workplace set only
 * the position; Home, POI and Task set both through PopulateContextHelper. When a lookup fails,
 * the cleared values stay in place and the action still finishes with success, so later actions
 * see an empty target.
 */
using Game.Session.Board;
using Game.Session.Entities.Data;
using MideTra.AI;
using MideTra.Math;
using UnityEngine;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Session.Sim;
using Game.Services.Settings;

namespace Game.AI.Actions {
    /// @copydoc
    /// MideTra::AI::ActionSetTarget
    public class ActionSetTarget : GameAction {
        public enum TargetType {
            LobbyEntrance,
            BoardExit,
            Workplace,
            Home,
            CurrentUnit,
            POI,
            Task
        }

        /// The target of the action
        public TargetType type;
        /// Target x-offset
        public RandomRangeF xoffset = new RandomRangeF(0f, 0f);

        /// Used by Home lookup
        public bool sleep;

        /// @copydoc
        /// MideTra::AI::Action::Clone
        public override GameAction Clone() {
            var clone = new ActionSetTarget();
            clone.type = this.type;
            // Builds a fresh range from the same bounds instead of assigning the original field.
            clone.xoffset = new RandomRangeF(xoffset.from, xoffset.to);
            clone.sleep = this.sleep;
            return clone;
        }

        internal override void OnStarted() {
            base.OnStarted();

            // Clear the target id
            context.targetid = 0;
            // Both values are reset before the switch, so a failed lookup cannot leave an older
            // target behind.
            context.targetpos = null;
            // Find the target id and position

            switch (type) {
                case TargetType.CurrentUnit: {
                        // The unit under the agent's own grid cell, if there is one, becomes the
                        // target id; no position is set.
                        var entity = Game.ctx.board.grid.FindEntityOrNull(context.agent.data.placement.gridpos);
                        if (entity != null) {
                            context.targetid = entity.id;
                        }
                    }
                    break;
                case TargetType.LobbyEntrance:
                    context.targetpos = (GridPosF)Game.ctx.board.grid.FindEntrance().pos;
                    break;
                case TargetType.BoardExit:
                    context.targetpos = FindSpawner();
                    break;
                case TargetType.Workplace: {
                        context.targetpos = FindWorkplaceTarget(context.agent.data.peep.workid);
                    }
                    break;
                case TargetType.Home:
                    PopulateContextWithHomeTarget();
                    break;
                case TargetType.POI:
                    PopulateContextWithPOITarget();
                    break;
                case TargetType.Task:
                    PopulateContextWithTaskTarget();
                    break;
                default:
                    Logger.Error("Can't find action target of type: " + type);
                    break;
            }

            Stop(true);
        }

        private GridPosF? FindTarget(int id) {
            // No target
            if (id == 0) {
                return null;
            }

            var target = Game.ctx.entityman.Find(id);
            if (target == null) {
                return null;
            }

            return GetRandomizedFootprint(target);
        }

        /// <summary>
        /// Starts at the target's footprint center and shifts only x, by a draw from xoffset using
        /// the agent's own rng. For example, a center of (5, 2) and a draw of 0.3 give (5.3, 2).
        /// With the default 0..0 range the result is the center.
        /// </summary>
        private GridPosF GetRandomizedFootprint(Entity target) {
            var rnd = context.agent.data.ident.rng;

            GridPosF pos;
            target.components.placement.GetFootprintCenter(out pos, true);
            pos.x += rnd.Generate(xoffset);
            return pos;
        }


        /// <summary>
        /// Without a workstation this returns a randomized footprint point. With one, the
        /// workstation offset is added to the workplace origin in world space, and the sum is
        /// converted back to grid units without snapping, so the fractional part is kept.
        /// </summary>
        private GridPosF? FindWorkplaceTarget(int id) {
            Entity agent = context.agent;
            Entity target = Game.ctx.entityman.Find(id);
            if (target == null) {
                return null;
            }

            // Agent has not workstation
            var workstation = agent.components.peep.FindWorkstation();
            if (workstation == null) {
                return GetRandomizedFootprint(target);
            }

            // Otherwise we have a workstation
            GridPos workplace_pos = target.components.placement.GetGridPosition();
            WorldPos workplace_pos_world = Game.ctx.board.grid.GridPosToWorldPos(workplace_pos);

            WorldPos anchor_pos = workplace_pos_world.Add(workstation.Value.GetPos(agent.data.ident.rng));
            return Game.ctx.board.grid.WorldPosToGridPosFNotSnapping(anchor_pos);
        }

        /// <summary>
        /// Prefers the spawner position reported by the peep component and falls back to the sim's
        /// default spawn point.
        /// </summary>
        private GridPosF FindSpawner() {
            var entity = context.agent;
            var peep = entity.components.peep;
            var spawner_pos = peep.FindSpawnerPos();
            {
                if (spawner_pos != null) {
                    return spawner_pos.Value;
                }
                return (GridPosF)Game.ctx.sim.spawners.GetDefaultSpawnPoint();
            }
        }

        /// <summary>
        /// An anchor is treated as an offset from the target's grid origin: it is converted to grid
        /// units without snapping and then added. For example, origin (10, 3) plus an anchor that
        /// converts to (1.5, 0) gives (11.5, 3). Without an anchor a randomized footprint point is
        /// used. Either way, both the id and the position are written.
        /// </summary>
        private void PopulateContextHelper(Entity target, WorldPos? anchor) {
            GridPosF pos_grid;
            if (anchor != null) {
                GridPosF relative_anchor_grid = Game.ctx.board.grid.WorldPosToGridPosFNotSnapping(anchor.Value);
                GridPos target_pos_grid = target.components.placement.GetGridPosition();
                pos_grid = target_pos_grid.Add(relative_anchor_grid);
            } else {
                pos_grid = GetRandomizedFootprint(target);
            }

            {
                context.targetid = target.id;
                context.targetpos = pos_grid;
            }
        }

        /// <summary>
        /// Uses the target of the peep's current task and that target's service anchor; no task, or
        /// no matching entity, leaves the context cleared.
        /// </summary>
        private void PopulateContextWithTaskTarget() {
            var task = context.agent.components.peep.GetTaskUnsafe();
            if (task == null) {
                return;
            }

            var target = Game.ctx.entityman.Find(task.targetid);
            if (target == null) {
                return;
            }

            var anchor_pos_wobj = context.agent.components.peep.FindServiceAnchor(target);
            PopulateContextHelper(target, anchor_pos_wobj);
        }

        /// <summary>
        /// Needs a point of interest that is set and still resolves to an entity; the visitor
        /// anchor is picked with the agent's rng.
        /// </summary>
        private void PopulateContextWithPOITarget() {
            if (!gamescript.ctx.IsPoiSet) {
                return;
            }

            var target = Game.ctx.entityman.Find(gamescript.ctx.poi);
            if (target == null) {
                return;
            }

            var anchor_pos_wobj = context.agent.components.peep.FindVisitorAnchor(target, context.agent.data.ident.rng);
            PopulateContextHelper(target, anchor_pos_wobj);
        }

        /// <summary>
        /// A home id that no longer resolves logs a warning and leaves the context cleared; the
        /// sleep field is passed to the home anchor lookup.
        /// </summary>
        private void PopulateContextWithHomeTarget() {
            var entity = context.agent;
            PeepData data = entity.data.peep;
            Entity target = Game.ctx.entityman.Find(data.homeid);
            if (target == null) {
                Logger.Warning("My home is suddenly gone: " + context.agent.GetUniqueName());
                return;
            }

            var anchor_pos_wobj = context.agent.components.peep.FindHomeAnchor(target, this.sleep);
            PopulateContextHelper(target, anchor_pos_wobj);
        }
    }
}
