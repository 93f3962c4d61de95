/*
 * Idle input mode: dragging pans the camera, a plain click selects the entity under the pointer or
 * clears the selection, and cancel deselects everything and forwards the cancel to the HUD. Other
 * modes return here through Start, which swaps the top of the input stack for a fresh
 * DefaultInputMode.
 */
using Game.Services.Settings;
using Game.Session.Entities;
using Game.Session.Board;
using Game.Systems.Events;
using UnityEngine;

namespace Game.Session.Input {

    public class DefaultInputMode : BaseInputMode {

        public DefaultInputMode()  {
        }

        public static bool IsDefaultActive { get { return Game.serv.input.Peek() is DefaultInputMode; } }

        public static void Start(bool force = false) {
			// Without force, nothing changes when the top handler is already a DefaultInputMode,
			// so repeated calls don't stack duplicate modes.
			if (!IsDefaultActive || force) {
                Game.serv.input.Replace(new DefaultInputMode());
            }
        }

        #region implement BaseInputMode

        protected override void DoDragMove(Vector2 pos, Vector2 lastpos) {
            var delta = pos - lastpos;
            // Drag pans follow the pointer immediately without tweening, which also clears any
            // pending tweened pan target.
            OnPan(delta, false);
        }

        protected override void DoMouseUp(Vector2 pos, bool wasDragging) {
            base.DoMouseUp(pos, wasDragging);
            // Clicks are ignored after a drag or while an IMGUI control holds hotControl.
            if (!wasDragging && GUIUtility.hotControl == 0) {
                ProcessClickOnEntity(pos);
            }
        }

        protected void ProcessClickOnEntity(Vector2 pos) {
            // The session context or board may be missing, and then the click is ignored.
            if (Game.ctx == null || Game.ctx.board == null) {
                return;
            }
            WorldPos worldpos = Game.serv.camera.ScreenToWorldPos(pos);
            Entity selentity = Game.ctx.board.grid.PickEntityUnderCursor(worldpos);
            // Only entities with a selection component handle the click; clicking empty space or
            // an unselectable entity deselects everything.
            if (selentity != null && selentity.components.selection) {
                selentity.components.selection.ProcessSelectionAction();
            } else {
                Game.ctx.board.DoDeselectAll();
            }
        }
        #endregion

        #region implement BaseInputHandler

        public override void OnHandlerActivated() {
            base.OnHandlerActivated();
            Game.ctx.events.Send(GameEventType.DefaultModeAfterStarted, 0, null);
        }

        public override bool OnCancel() {
            Game.ctx.board.DoDeselectAll();
            Game.ctx.hud.OnCancel();
            // Returns true to report the cancel as handled.
            return true;
        }

        #endregion
    }
}
