/*
 * Tutorial step that first hides any arrow already shown, then shows an arrow either on a named UI
 * element under the canvas or at a world point converted from pos.
 */
using Game.Services;
using Game.Session.Board;
using MideTra.AI;
using UnityEngine;
using Game.Util;

namespace Game.AI.Actions.Tutorial {
    public class TutShowArrow : GameAction {
        public TutorialArrow.Type type;
        public Vector2 offset;
        public string uiname;
        public GridPosF pos = new GridPosF();

        public override GameAction Clone() {
            var clone = new TutShowArrow();
            clone.type = this.type;
            clone.offset = this.offset;
            clone.uiname = this.uiname;
            clone.pos = this.pos;
            return clone;
        }

        internal override void OnStarted() {
            base.OnStarted();
            if(Game.serv.tutorial.IsShowingArrow) {
                Game.serv.tutorial.HideArrow();
            }
            
            if(uiname != null) {
                Game.serv.tutorial.ShowArrowOnUI(type, offset, FindUIElementNamed(uiname));
            } else if(!pos.Equals(new GridPosF())) {
                var worldpos = pos.ToWorldPos();
                // The world position is computed once, and the lambda always returns that fixed
                // point.
                Game.serv.tutorial.ShowArrowInWorld(type, () => worldpos);
            }
            Stop(true);
        }

        private GameObject FindParent() {
            if(uiname == null) {
                return null;
            }
            
            return FindUIElementNamed(uiname);
        }

        private static GameObject FindUIElementNamed(string name) {
            var c = UIUtil.FindChild(UIUtil.FindCanvas().transform, name, true);
            // Returns null when no child with that name is found.
            return c != null ? c.gameObject : null;
        }
    }
}
