/*
 * Tutorial step that asks the tutorial service to hide its highlight and completes in the same
 * step.
 */
using Game.Services;
using MideTra.AI;

namespace Game.AI.Actions.Tutorial {
    /// Hide the highlight immediately
    public class TutHideHighlight : GameAction {
        public override GameAction Clone() {
            return new TutHideHighlight();
        }

        internal override void OnStarted() {
            base.OnStarted();
            Game.serv.tutorial.HideHighlight();
            Stop(true);
        }
    }
}
