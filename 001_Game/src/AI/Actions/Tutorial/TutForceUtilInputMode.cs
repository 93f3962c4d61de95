/*
 * Tutorial step that replaces the current input mode with a new AddPipeInputMode for the
 * configured type, then finishes at once.
 */
using Game.Session.Board;
using Game.Session.Input;
using MideTra.AI;

namespace Game.AI.Actions.Tutorial {
    /// Swap to the utility pipe input mode
    public class TutForceUtilInputMode : GameAction {
        public RangeType type;

        public override GameAction Clone() {
            var clone = new TutForceUtilInputMode();
            clone.type = this.type;
            return clone;
        }

        internal override void OnStarted() {
            base.OnStarted();
            Game.serv.input.Replace(new AddPipeInputMode(type));
            Stop(true);
        }
    }
}
