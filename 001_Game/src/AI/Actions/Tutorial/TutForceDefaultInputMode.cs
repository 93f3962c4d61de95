/*
 * Tutorial step that switches input back by starting DefaultInputMode, then finishes in the same
 * step.
 */
using Game.Session.Input;
using MideTra.AI;

namespace Game.AI.Actions.Tutorial {
    /// Swap to default input mode
    public class TutForceDefaultInputMode : GameAction {
        public override GameAction Clone() {
            return new TutForceDefaultInputMode();
        }

        internal override void OnStarted() {
            base.OnStarted();
            DefaultInputMode.Start();
            Stop(true);
        }
    }
}
