/*
 * Makes the agent wait for the elevator at its own grid cell. OnStarted asks that element to open,
 * and OnUpdate polls until it is open, fails after 0.8 game hours, or fails when the element goes
 * away. When entering a broken elevator, a peep that does not ignore breakage complains once
 * through the shared complaint sequence and then finishes with success.
 */
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Data;
using Game.Session.Sim;
using MideTra.AI;
using UnityEngine;

namespace Game.AI.Actions {
    public class ActionWaitForElevator : GameAction {
        public const float ACTION_TIMEOUT_HOURS = 0.8f;

        private float _startTime;
        private float _timeoutTime;
        private Entity _elevator;
        private bool _complained = false;

        public bool entry = false;

        public ActionWaitForElevator() { }

        public ActionWaitForElevator(bool entry) {
            this.entry = entry;
        }

        public override GameAction Clone() {
            var clone = new ActionWaitForElevator();
            clone.entry = this.entry;
            return clone;
        }

        internal override void OnStarted() {
            base.OnStarted();

            _startTime = Game.ctx.clock.elapsedSimSeconds;
            // The deadline is fixed in sim seconds at start: 0.8 × SIM_SECONDS_PER_CALENDAR_HOUR
            // after _startTime.
            _timeoutTime = _startTime + ACTION_TIMEOUT_HOURS * GameClock.SIM_SECONDS_PER_CALENDAR_HOUR;

            GridPos pos = this.agent.components.placement.GetGridPosition();
            _elevator = Game.ctx.board.grid.FindEntityOrNull(pos);

            // null or missing path component
            if (_elevator == null || _elevator.components.path == null) {
                Stop(false);
                return;
            }

            _elevator.components.path.RequestOpen();
        }

        internal override void OnUpdate() {
            base.OnUpdate();

            float time = Game.ctx.clock.elapsedSimSeconds;
            // timeout
            if (time >= _timeoutTime) {
                Stop(false);
                return;
            }

            // never find the entity, gone null
            if (_elevator == null || _elevator.data.path == null || !_elevator.enabled || !_elevator.initialized) {
                Stop(false);
                return;
            }

            var peep = this.agent.components.peep;
            var ignoreBroken = peep.DoesIgnoreBreakage();
            if (entry && _elevator.data.path.broken && !ignoreBroken) {
                // The first pass interrupts the script and leaves the action active; the next
                // update that still finds the elevator broken ends the wait as done rather than
                // failed.
                if (!_complained) {
                    ((GameScript)this.Script).InterruptWithActions(ActionCheckBrokenPathElement.MakeComplaintActions());
                    _complained = true;
                    return;
                }

                Stop(true);
                return;
            }

            if (_elevator.data.path.open) {
                Stop(true);
                return;
            }
        }
    }
}
