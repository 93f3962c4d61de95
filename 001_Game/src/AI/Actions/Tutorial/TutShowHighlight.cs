/*
 * Tutorial step that hides any highlight already shown, then shows a highlight over the grid area
 * given by pos and size, and completes in the same step.
 */
using MideTra.AI;
using Game.Session.Input;
using Game.Session.Board;
using Game.Services;

namespace Game.AI.Actions.Tutorial {
    /// Show a highlight over a grid area
    public class TutShowHighlight : GameAction {
        public GridPos pos;
        /// <summary>
        /// size is a GridPos, so the area is measured in grid units, the same as pos.
        /// </summary>
        public GridPos size;

        /// @copydoc
        /// MideTra::AI::Action::Clone
        public override GameAction Clone() {
            var clone = new TutShowHighlight();
            clone.pos = this.pos;
            clone.size = this.size;
            return clone;
        }

        internal override void OnStarted() {
            base.OnStarted();
            if (Game.serv.tutorial.IsShowingHighlight)
                Game.serv.tutorial.HideHighlight();
            Game.serv.tutorial.ShowHighlight(pos, size);
            Stop(true);
        }
    }
}
