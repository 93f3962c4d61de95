/*
 * Picks a trash entity's sprite from its grid position and keeps a removal task queued for it.
 * Update reselects the animation whenever the inserted position changes. Every four simulated
 * hours it asks support for a removal task unless one is already assigned or waiting.
 */
using System;

using Game.Session.Board;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Session.Sim;

namespace Game.Session.Entities.Components
{
    public class TrashComponent : BaseComponent
    {
        private GridPos _lastpos;
        private float _nextUpdateTs;
        private readonly float REMOVE_TASK_HOURS = 1f;
        /// <summary>
        /// Four calendar hours expressed in simulated seconds. _nextUpdateTs starts at zero, so the
        /// first check runs on the first Update once the clock has advanced.
        /// </summary>
        private readonly float REMOVE_CHECK_FREQ_SECONDS = 4f * GameClock.SIM_SECONDS_PER_CALENDAR_HOUR;

        public TrashConfig config { get { return _baseConfig as TrashConfig; } }

        private void Update()
        {
            PlacementData data = _entity.data.placement;
            if (data.inserted && !data.gridpos.Equals(_lastpos))
            {
                _lastpos = data.gridpos;
                UpdateFrame();
            }

            if (Game.ctx.clock.elapsedSimSeconds > _nextUpdateTs)
            {
                _nextUpdateTs = Game.ctx.clock.elapsedSimSeconds + REMOVE_CHECK_FREQ_SECONDS;
                TryAddTrashCleanupTask();
            }
        }

        private void UpdateFrame()
        {
            int count = config.animations.Count;
            int width = Game.ctx.scenario.board.board.width;
            // Turns the position into a cell index and wraps it into the animation list. Example:
            // width 100, position (3,2) and 4 animations give 203 % 4 = 3.
            int frameid = Math.Abs(_lastpos.x + _lastpos.y * width) % count;

            // Any index outside the list is logged and the current animation is kept.
            if (frameid >= count || frameid < 0)
            {
                Logger.Warning("invalid frame " + frameid + " out of " + count);
                return;
            }

            string animation = config.animations[frameid];
            _entity.components.sprite.SetAnimation(animation);
        }

        private void TryAddTrashCleanupTask()
        {
            // This check prevents queuing a second removal task for the same entity while one is
            // assigned or waiting.
            bool isalreadytask = Game.ctx.sim.support.IsTargetTaskAssignedOrWaiting(SupportTaskType.TaskRemove, _entity.id);
            if (!isalreadytask)
            {
                Game.ctx.sim.support.AddNewTask(SupportTaskType.TaskRemove, _entity.id, REMOVE_TASK_HOURS);
            }
        }

    } // TrashComponent
} // Game.Session.Entities.Components
