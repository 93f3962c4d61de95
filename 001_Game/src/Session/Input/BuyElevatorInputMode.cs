/*
 * Restricts elevator placement to spots where the new car joins an existing shaft, on top of the
 * normal entity placement rules. CanPaint first defers to BuyEntityInputMode, then applies the
 * template's stacking rule by probing the grid row above and below the cursor for elevator
 * entities. When only the stacking rule fails, OnFailedPaint shows an elevator-specific hint
 * instead of the generic failure feedback.
 */
using Game.Services;
using Game.Session.Entities.Config;
using Game.UI.Session;
using UnityEngine;
using Game.Session.Board;
using System;

namespace Game.Session.Input {
    public class BuyElevatorInputMode : BuyEntityInputMode {

        public BuyElevatorInputMode(string templateName, Action<bool> finishCallback = null) : base(templateName, finishCallback) {
        }

        public BuyElevatorInputMode(EntityTemplate template, Action<bool> finishCallback = null) : base(template, finishCallback) {
        }

        protected override bool CanPaint() {
            // Any template without path config is rejected, since the stacking rules live there.
            if (!base.CanPaint() || _cursortemplate.path == null) {
                return false;
            }
            switch (_cursortemplate.path.stacking) {
                case PathConfig.Stacking.ElevatorFromGroundFloor:
                    // Ground-floor elevators may start only on row 0 or directly above or below an
                    // elevator in the same column.
                    return _cursorpos.y == 0 || IsStacked(-1) || IsStacked(1);
                case PathConfig.Stacking.ElevatorFromAnyFloor:
                    // The && binds first, so this reads: stacked above, stacked below, or no
                    // elevator touching either end of the footprint in the rows above and below.
                    // That last case lets a new shaft start on any floor, but only away from other
                    // shafts.
                    return IsStacked(-1) || IsStacked(1) || NotTouchingElevator(1) && NotTouchingElevator(-1);
                default:
                    // Any other stacking mode is logged and refused.
                    Logger.Warning("Unexpected elevator stacking: " + _cursortemplate.path.stacking);
                    return false;
            }
        }

        /* o
         * T<-check for this
         * x<-start from this
         */
        private bool IsStacked(int dy) {
            // dy is -1 for the row below and 1 for the row above; only an elevator aligned to the
            // cursor's column counts as stacked.
            var pos = _cursorpos.Add(0, dy);
            return FoundElevator(pos, true);
        }

        private bool FoundElevator(GridPos pos, bool mustAlign) {
            var e = Game.ctx.board.grid.FindEntityOrNull(pos);
            // With mustAlign, the found elevator's grid x must equal the cursor's x, so an offset
            // neighbour sharing the cell does not count as a stack.
            return e != null && e.components.path != null && e.components.path.config.type == PathModType.Elevator
                && (!mustAlign || e.components.placement.GetGridPosition().x == _cursorpos.x);
        }

        /* o o
         * T T<-check for this
         * x<-start from this
         */
        private bool NotTouchingElevator(int dy) {
            // Only the leftmost and rightmost columns of the footprint are probed; for a width of
            // 2 those are dx 0 and 1, and for width 1 the same cell is checked twice.
            int sizex = _cursortemplate.placement.size.x;
            int end = sizex - 1;
            return NotTouchingElevator(0, dy) && NotTouchingElevator(end, dy);
        }

        private bool NotTouchingElevator(int dx, int dy) {
            var pos = _cursorpos.Add(dx, dy);
            // Alignment is ignored here: any elevator in the probed cell counts as touching.
            return !FoundElevator(pos, false);
        }

        protected override void OnFailedPaint(bool dragging) {
            // The elevator hint is used only when the generic placement would succeed and the
            // stacking rule alone refuses; every other failure falls back to the base feedback.
            if (base.CanPaint() && _cursortemplate.path != null && !CanPaint()) {
                bool fancy = _cursortemplate.path.stacking == PathConfig.Stacking.ElevatorFromAnyFloor;
                var mohintKey = fancy ? "ui.mohint.elevatorfancy" : "ui.mohint.elevator";
                TryShowMouseover(Loc.Get(mohintKey));
                PlayPaintSound(false);
            } else {
                base.OnFailedPaint(dragging);
            }
        }
    }
}
