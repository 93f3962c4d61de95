using Game.Services;
using Game.Util;
using MideTra.AI;

namespace Game.AI.Actions.Tutorial {
    /// <summary>
    /// Shows the tutorial's text box at one place on the screen, in place of the one shown before.
    /// </summary>
    public class TutShowInfo : GameAction {
        /// Where the box shows
        public enum Type { TopRight, TopCenter, MiddleCenter }

        public Type type = Type.TopCenter;

        /// Text key
        public string text;

        public override GameAction Clone() {
            var clone = new TutShowInfo();
            clone.type = this.type;
            clone.text = this.text;
            return clone;
        }

        internal override void OnStarted() {
            base.OnStarted();
            Game.serv.tutorial.ShowInfo(GetPrefab(type), Loc.Get(text));
            Stop(true);
        }

        private static UIPrefab GetPrefab(Type type) {
            switch (type) {
                case Type.TopRight: return UIPrefab.TutorialTopRightInfo;
                case Type.MiddleCenter: return UIPrefab.TutorialMiddleCenterInfo;
                default: return UIPrefab.TutorialTopCenterInfo;
            }
        }
    }
}
