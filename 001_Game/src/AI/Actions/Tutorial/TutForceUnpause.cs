/*
 * Tutorial step that undoes a UI pause and drops a speed above 1 back to normal. The two checks
 * are independent, and speeds of 1 or below are left alone.
 */
using Game.Session.Sim;
using MideTra.AI;

namespace Game.AI.Actions.Tutorial {
    /// Force the game to unpause
    public class TutForceUnpause : GameAction {
        public override GameAction Clone() {
            return new TutForceUnpause();
        }

        internal override void OnStarted() {
            base.OnStarted();
            GameClock clock = Game.ctx.clock;
            if (clock.isPausedByUI) {
                clock.ToggleSpeedPaused(true);
            }

            if (clock.speedMultiplier > 1.0f) {
                Game.ctx.clock.SetSpeedNormal();
            }
            Stop(true);
        }
    }
}
