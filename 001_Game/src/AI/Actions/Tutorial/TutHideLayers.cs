/*
 * Tutorial step that force-closes the HUD map's layers through ForceCloseAll and completes in the
 * same step.
 */
using MideTra.AI;
using Game.Session.Input;
using Game.Session.Board;

namespace Game.AI.Actions.Tutorial {
    /// Close all map layers
    public class TutHideLayers : GameAction {
        /// @copydoc
        /// MideTra::AI::Action::Clone
        public override GameAction Clone() {
            return new TutHideLayers();
        }

        internal override void OnStarted() {
            base.OnStarted();
            Game.ctx.hud.hudmap.ForceCloseAll();
            Stop(true);
        }
    }
}
