/*
 * Tutorial step that asks the tutorial service to hide its arrow and completes in the same step.
 */
using Game.Services;
using MideTra.AI;

namespace Game.AI.Actions.Tutorial {
    /// Hide the arrow immediately
    public class TutHideArrow : GameAction {
        public override GameAction Clone() {
            return new TutHideArrow();
        }

        internal override void OnStarted() {
            base.OnStarted();
            Game.serv.tutorial.HideArrow();
            Stop(true);
        }

    }
}
