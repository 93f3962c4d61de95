/*
 * Removes units and floors under the cursor at no cost. The _lastDeleted state keeps one press
 * from mixing kinds: a press that first removes a unit removes nothing more, and a press that
 * first removes a floor goes on removing floors only. The state resets on release and whenever the
 * cursor moves with the pointer up. Floor removal also clears the wallpaper and the pipes on that
 * cell.
 */
using Assets.Code.Music;
using Game.Services;
using Game.Session.Entities;
using Game.Session.Board;
using Game.Systems.Events;
using UnityEngine;
using MideTra.Math;

namespace Game.Session.Input {
    public class DeleteEntityMode : AbstractPaintInputMode {
        private enum LastDeleted {
            None,
            Units,
            Floor
        }

        /// <summary>
        /// Kind of the first deletion made during the current press; None means nothing has been
        /// deleted yet.
        /// </summary>
        private LastDeleted _lastDeleted = LastDeleted.None;

        public DeleteEntityMode() {
            _cursortemplate = Game.ctx.entityman.FindTemplate("floor-cursor");
        }

        /// <summary>
        /// Floors may be deleted at the start of a press or after earlier floor deletions in the
        /// same press.
        /// </summary>
        private bool canDeleteFloor { get { return _lastDeleted == LastDeleted.Floor || _lastDeleted == LastDeleted.None; } }

        /// <summary>
        /// A unit may be deleted only as the first deletion of a press, so each press removes at
        /// most one unit.
        /// </summary>
        private bool canDeleteUnits { get { return _lastDeleted == LastDeleted.None; } }

        public override void GetInfoText(out string title, out string body, out bool delete) {
            title = Loc.Get("ui.mode.delete");
            body = string.Empty;
            delete = true;
        }

        protected override Color GetCursorColor(bool enabled) {
            return enabled ? Color.red : Color.gray;
        }

        protected override void UpdateCursor() {
            base.UpdateCursor();
            // Replaces whatever animation the base chose, so the cursor always shows the delete
            // animation.
            _cursor.components.sprite.SetAnimation("delete", false);
        }

        protected override void DoMoveCursor(GridPos gridpos, WorldPos worldpos) {
            _cursor.components.sprite.MoveAnimation(_grid.GridPosToWorldPos(gridpos));
            // Hovering with the pointer up resets the lock, so the next press starts fresh.
            if (!_isDown) {
                _lastDeleted = LastDeleted.None;
            }
        }

        protected override void DoMouseUp(Vector2 scrpos, bool wasDragging) {
            base.DoMouseUp(scrpos, wasDragging);
            _lastDeleted = LastDeleted.None;
        }

        protected override bool CanPaint() {
            if (!_grid.IsGridPosValid(_cursorpos)) {
                return false;
            }

            GridCell cell = _grid.FindGridCell(_cursorpos);
            // A cell counts as deletable when it has a floor, a unit, or both.
            return cell.hasFloor || cell.hasUnit;
        }

        protected override bool CanPay() {
            // Deletion costs nothing and never fails for lack of money.
            return true;
        }

        protected override void PayAndPaint() {
            GridCell cell = _grid.FindGridCell(_cursorpos);
            if (!cell.hasFloor && !cell.hasUnit) {
                return;
            }

            // The unit is tried first; after it is removed, _lastDeleted is Units and
            // canDeleteFloor is false, so the floor below stays for a later press.
            if (cell.hasUnit && canDeleteUnits) {
                ProcessRemoveUnit(cell);
            }
            // A cell that still reports a unit never loses its floor.
            if (!cell.hasUnit && cell.hasFloor && canDeleteFloor) {
                ProcessRemoveFloor(cell);
            }
        }

        protected override void OnFinish(bool successful) {
            base.OnFinish(successful);
            PlayPaintSound(false);
        }

        protected override UIEffectType GetPaintSound(bool start, bool end) {
            return start ? UIEffectType.BulldozerStart : end ? UIEffectType.BulldozerEnd : _rng.PickElement(UIEffects.BULLDOZER_SNAP);
        }

        protected void ProcessRemoveFloor(GridCell cell) {
            // The floor entity is looked up by the cell's wallId, and its wallpaper is cleared
            // before the floor itself is removed.
            Entity floor = Game.ctx.entityman.Find(cell.wallId);
            floor.components.floor.ClearWallpaper();
            Game.ctx.board.grid.ClearFloor(cell.pos, false);
            // Any pipes on the cell that can be removed go with the floor.
            Game.ctx.sim.infra.DoRemoveAllPipesWeCan(cell.pos);

            // The event carries id 0 and the cell position, since the floor is identified by
            // position.
            Game.ctx.events.Send(GameEventType.EntityAfterDestroyedByPlayer, 0, cell.pos);
            _lastDeleted = LastDeleted.Floor;
            PlayPaintSound(true);
        }

        protected void ProcessRemoveUnit(GridCell cell) {
            int unitId = cell.unitId;

            Entity unit = Game.ctx.entityman.Find(unitId);
            // When the grid names a unit that cannot be found or has no placement component, a
            // warning is logged and _lastDeleted stays unchanged.
            if (unit == null || unit.components.placement == null) {
                Logger.Warning("Missing entity in grid position " + cell.pos);
                return;
            }

            unit.components.placement.DeleteEntity(false);
            _lastDeleted = LastDeleted.Units;
            PlayPaintSound(true);
        }
    }
}
