/*
 * Tutorial step that hides a popup chosen by type. Consultants hides the sim's consultants popup;
 * any other value only logs a warning. The step succeeds in both cases.
 */
using MideTra.AI;

namespace Game.AI.Actions.Tutorial {
    public class TutForceRemovePopup : GameAction {
        /// Popup type
        public enum Type {
            Consultants
        }
        
        public Type type;

        public override GameAction Clone() {
            var clone = new TutForceRemovePopup();
            clone.type = type;
            return clone;
        }

        internal override void OnStarted() {
            base.OnStarted();
            switch(type) {
                case Type.Consultants:
                    Game.ctx.sim.consultants.HidePopup();
                    break;
                default:
                    Logger.Warning("Unknown type: " + type);
                    break;
            }
            Stop(true);
        }
    }
}
