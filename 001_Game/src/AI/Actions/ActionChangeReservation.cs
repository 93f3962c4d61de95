/*
 * Shared base for actions that set or clear an agent's anchor claim on a target's reservations
 * component. Subclasses choose the target, the hours and the sleep flag, and OnStarted applies the
 * change in a single step.
 */
using Game.Session.Entities;
using Game.Session.Entities.Components;
using Game.Session.Entities.Data;
using MideTra.AI;

namespace Game.AI.Actions {
    public abstract class ActionChangeReservation : GameAction {
        public enum Action {
            Set,
            Clear
        }

        public Action action;

        protected abstract bool getSleep { get; }
        protected abstract float getHours { get; }
        protected abstract Entity FindTarget();

        protected ActionChangeReservation() : base() { }

        internal override void OnStarted() {
            var target = FindTarget();
            if (target != null && target.components.reservations != null) {
                if (action == Action.Set) {
                    target.components.reservations.TryClaimAnchor(context.agent, getHours, getSleep);
                } else {
                    target.components.reservations.UnclaimAnchor(context.agent);
                }
            }

            // Finishes at once and reports success whether or not a target was found or the claim
            // was granted.
            Stop(true);
        }
    }
}
