/*
 * Records the handler name in the script context's onfail slot, overwriting any earlier value, and
 * finishes with success in the same step.
 */
using MideTra.AI;

namespace Game.AI.Actions {
    public class ActionSetOnFailure : GameAction {
        public string handler;

        public override GameAction Clone() {
            var clone = new ActionSetOnFailure();
            clone.handler = this.handler;
            return clone;
        }

        internal override void OnStarted() {
            base.OnStarted();
            context.onfail = handler;
            Stop(true);
        }
    }
}
