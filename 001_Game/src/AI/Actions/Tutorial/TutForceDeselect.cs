/*
 * Tutorial step that calls the board's DoDeselectAll and completes with success in the same step.
 */
using MideTra.AI;

namespace Game.AI.Actions.Tutorial {
    /// Deselect the current selection
    public class TutForceDeselect : GameAction {
        public override GameAction Clone() {
            return new TutForceDeselect();
        }

        internal override void OnStarted() {
            base.OnStarted();
            Game.ctx.board.DoDeselectAll();
            Stop(true);  
        }
    }
}
