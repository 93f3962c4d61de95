/*
 * Paint mode that adds floor cells at the cursor, using the floor-cursor template and showing the
 * lot display while active. Cost comes from the floor-base template's build-cost config. CanPaint
 * needs that cost to be affordable and the grid to accept a floor at the cursor cell. A successful
 * paint charges the player, plays a sound and adds the floor. Failed clicks show a hint giving the
 * reason, and leaving the mode plays the construction-end sound and requests memory reclaim.
 */
namespace Game.Session.Input {
	using System;
	using global::Assets.Code.Music;
	using global::Game.Session.Board;
	using global::Game.Session.Entities;
	using global::Game.Session.Entities.Config;
	using global::Game.Session.Entities.Data;
	using global::Game.Session.Sim;
	using global::Game.Systems.Events;
	using global::Game.Systems.Values;
	using global::Game.Services;

	using UnityEngine;

	public class AddFloorInputMode : AbstractPaintInputMode {
		protected EntityTemplate _floortemplate;
		protected bool _thisMovementSucceeded;
		protected GridPos? _lastPlacementPos;

		public AddFloorInputMode() : base() {
			_cursortemplate = Game.ctx.entityman.FindTemplate("floor-cursor");
			_floortemplate = Game.ctx.entityman.FindTemplate("floor-base");
		}

		public override void GetInfoText(out string title, out string body, out bool delete) {
			Money cost = this.GetBuildCostAtCursor();
			title = Loc.Get("ui.mode.addfloor");
			body = Loc.Get("ui.mode.addfloorcost", "cost", Loc.Money(cost));
			delete = false;
		}

		public override void OnHandlerActivated() {
			base.OnHandlerActivated();
			Game.ctx.hud.lots.ShowLotDisplay(true);
		}

		public override void OnHandlerDeactivated() {
			Game.ctx.hud.lots.ShowLotDisplay(false);
			Game.instance.ReclaimMemoryAsync(false);
			base.OnHandlerDeactivated();
		}

		protected override void UpdateCursor() {
			base.UpdateCursor();

			// The base call already recoloured the cursor; this also switches its animation to
			// match.
			bool positive = this.ShouldShowPositiveCursor();
			if (positive) {
				this._cursor.components.sprite.SetAnimation("default", false);
			} else {
				this._cursor.components.sprite.SetAnimation("error", false);
			}
		}

		protected override void DoMouseDown(Vector2 pos) {
			base.DoMouseDown(pos);
			// Reset on each press so OnFailedPaint can tell whether anything was built since the
			// button went down.
			_thisMovementSucceeded = false;
		}

		protected override void DoMoveCursor(GridPos gridpos, WorldPos worldpos) {
			this._cursor.components.placement.MoveWorld(worldpos);
		}

		private Money GetBuildCostAtCursor() {
			GridPos gridpos = this._cursor.data.placement.gridpos;
			SmartValueLocationBasedConfig floorbuildcostconfig = _floortemplate.floor.floorbuildcost;
			// Evaluated at column 0 of the cursor's row, so every cell in a row costs the same. A
			// cursor at (7, 3) is priced at (0, 3).
			return (Money)floorbuildcostconfig.Evaluate(new GridPos(0, gridpos.y), this._floortemplate, null);
		}

		protected override bool CanPaint() {
			if (!CanPay()) {
				return false;
			}
			GridPos gridpos = this._cursor.data.placement.gridpos;
			bool alreadyPlaced;
			return _grid.CanAddFloor(gridpos, _floortemplate, out alreadyPlaced);
		}

		protected override bool CanPay() {
			return Game.ctx.sim.player.CanSpend(GetBuildCostAtCursor());
		}

		protected override void PayAndPaint() {
			GridPos gridpos = this._cursor.data.placement.gridpos;
			Game.ctx.sim.player.DoAdd(this.GetBuildCostAtCursor(), Reason.BuildCost, (GridPosF)gridpos);
			PlayPaintSound(true);
			_grid.AddFloor(gridpos, false);
			_lastPlacementPos = gridpos;
			_thisMovementSucceeded = true;
		}

		protected override void OnFinish(bool successful) {
			base.OnFinish(successful);
			PlayPaintSound(false);
		}

		protected override void OnFailedPaint(bool dragging) {
			// Hints appear only for a non-drag release with no floor built since mouse down, which
			// keeps the release that ends a successful drag silent. A release on the cell just
			// built is also skipped.
			if (dragging || _thisMovementSucceeded) {
				return;
			}
			GridPos gridpos = this._cursor.data.placement.gridpos;
			if (_lastPlacementPos.HasValue) {
				if (_lastPlacementPos.Value.Equals(gridpos)) {
					return;
				}
			}
			// Reasons are checked in order: outside the lot bounds, floor-space cap reached, cost
			// unaffordable. Otherwise a generic floor hint is shown with the can't-build sound.
			var space = Game.ctx.board.space;
			if (!Game.ctx.scenario.board.lot.IsInsideBoundaries(gridpos)) {
				TryShowMouseover(Loc.Get("ui.mohint.lotboundaries"), -20f);
			} else if (!space.IsFloorSpaceUnderCap) {
				TryShowMouseover(Loc.Get("ui.mohint.floorspacecap", "area", Loc.Area(space.lotFloorSpaceCapCurrent)), -20f);
			} else {
				if (!this.CanPay()) {
					Money moneyCursorVal = GetBuildCostAtCursor();
					TryShowMouseover(Loc.Get("ui.mohint.cost") + "\n" + Loc.Get("ui.iconcostline", "text", moneyCursorVal, "icon", Loc.Get("ui.icon.cross")), -20f);
				} else {
					TryShowMouseover(Loc.Get("ui.mohint.floor"), -20f);
					// bzzt
					Game.serv.audio.PlayUISFX(UIEffectType.CantBuildHere);
				}
			}
		}
	}
}
