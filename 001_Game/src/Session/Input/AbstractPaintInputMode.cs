/*
 * Base for input modes that place entities by clicking or dragging a cursor entity over the grid.
 * Subclasses set _cursortemplate before activation and supply the pay, paint and cursor-move
 * steps. Activation seeds the random generator from the sim clock, creates the cursor off-board,
 * clears selection and announces the mode. Mouse moves reposition the cursor through
 * UpdateCursorPosition. Mouse-up calls TryPaint, and so does a drag onto a new cell when the
 * template's placement allows painting. Deactivation runs OnFinish while the cursor still exists,
 * then destroys it.
 */
namespace Game.Session.Input {
	using global::Assets.Code.Music;
	using global::Game.Session.Board;
	using global::Game.Session.Entities;
	using global::Game.Session.Entities.Config;
	using global::Game.Session.Entities.Data;
	using global::Game.Systems.Events;
	using MideTra.Math;

	using UnityEngine;

	public abstract class AbstractPaintInputMode : BaseInputMode {
		protected Grid _grid;
		protected EntityTemplate _cursortemplate;
		protected Entity _cursor;
		protected GridPos _cursorpos;
		protected WorldPos _mousepos;

		protected IRandom _rng;
		protected bool _successful;
		protected int _paintcount;

		public abstract void GetInfoText(out string title, out string body, out bool delete);

		protected AbstractPaintInputMode() : base() { }

		#region InputModeHandler

		public override void OnHandlerActivated() {
			base.OnHandlerActivated();
			_rng = new Xorshift();
			// Elapsed seconds are truncated to a whole number for the seed.
			_rng.Init((uint)Game.ctx.clock.elapsedSimSeconds);
			this._grid = Game.ctx.board.grid;
			CreateCursor();
			Game.ctx.board.DoDeselectAll();
			Game.ctx.events.Send(GameEventType.PaintModeAfterStarted, 0);
		}

		public override void OnHandlerDeactivated() {
			HideMouseover();
			Game.ctx.events.Send(GameEventType.PaintModeBeforeEnded, 0);
			// Runs before the cursor is destroyed, so overrides can still read it.
			this.OnFinish(_successful);
			DestroyEntityIfNotPlaced();
			this._grid = null;
			base.OnHandlerDeactivated();
		}

		protected override void DoDragMove(Vector2 scrpos, Vector2 lastpos) {
			bool cursorchanged = UpdateCursorPosition(scrpos);
			if (_cursor.config.placement.paint) {
				if (cursorchanged) {
					TryPaint(true);
				}
			}
		}

		protected override void DoMouseMove(Vector2 scrpos, Vector2 lastpos) {
			UpdateCursorPosition(scrpos);
		}

		protected override void DoMouseUp(Vector2 scrpos, bool wasDragging) {
			UpdateCursorPosition(scrpos);
			TryPaint(false);
		}

		public override bool OnCancel() {
			DefaultInputMode.Start(false);
			return true;
		}
		#endregion

		public string cursorTemplateName {
			get {
				return this._cursortemplate == null ? null : this._cursortemplate.template;
			}
		}

		protected virtual void CreateCursor() {
			_successful = false;
			this._cursor = Game.ctx.board.CreateEntity(_cursortemplate, PlacementData.INVALID_POS_VECTOR, false);
		}

		protected void DestroyEntityIfNotPlaced() {
			if (this._cursor != null) {
				Game.ctx.entityman.DestroyEntity(this._cursor, false);
				this._cursor = null;
			}
		}

		/// <summary>
		/// All four checks run even after one fails, and the result stays in _successful for
		/// OnFinish. hotControl is non-zero while an immediate-mode GUI control holds the mouse,
		/// which blocks painting through it.
		/// </summary>
		protected void TryPaint(bool dragging) {
			this._successful = true;

			if (!_isDown) {
				_successful = false;
			}

			if (UnityEngine.GUIUtility.hotControl != 0) {
				_successful = false;
			}

			if (!CanPaint()) {
				_successful = false;
			}

			if (!CanPay()) {
				_successful = false;
			}

			// done special-checking, go ahead and paint!
			if (_successful) {
				UpdateCursor();
				_successful = true;
				PayAndPaint();
				// Counted after PayAndPaint, so the sound played inside the first paint sees a
				// count of zero and uses the start effect.
				_paintcount++;

			} else {
				OnFailedPaint(dragging);
			}

			if (!dragging) {
				_mouseoverStarted = false;
			}
		}

		protected virtual void OnFailedPaint(bool dragging) { }

		protected abstract void DoMoveCursor(GridPos gridpos, WorldPos worldpos);

		/// <summary>
		/// Moves the currently selected template to the cursor.
		/// </summary>
		/// <param name="scrpos"></param>
		protected bool UpdateCursorPosition(Vector2 scrpos) {
			if (_cursor == null) {
				return false;
			}
			MaybeHideMouseover();

			WorldPos worldpos = Game.serv.camera.ScreenToWorldPos(scrpos);
			// Shifts the point by half of the footprint minus one cell, so the pointer sits over
			// the middle of a multi-cell entity. A width of 3 moves it left by one cell width; a
			// width of 1 does not move it.
			worldpos.y -= (Grid.CELLSIZE.y * (this._cursor.config.placement.size.y - 1)) / 2;
			worldpos.x -= (Grid.CELLSIZE.x * (this._cursor.config.placement.size.x - 1)) / 2;
			GridPos gridpos = _grid.WorldPosToGridPos(worldpos);

			float distance = this._cursorpos.DistanceTo(gridpos);
			// Positions under half a cell apart count as the same cell. While dragging, the move
			// must also be under 5 world units to be ignored.
			bool issame = distance < 0.5f;
			if (issame && _isDragging) {
				var worldDistance = worldpos.DistanceTo(_mousepos);
				issame &= worldDistance < 5;
			}
			if (issame) {
				return false;
			}

			if (_isDragging) {
				float xDist = worldpos.x - _mousepos.x;
				float tolerance = Grid.CELLSIZE.x;
				// While dragging, horizontal travel beyond one cell width from the last accepted
				// point is cut back. With a cell width of 4, a move of +10 becomes +4 and a move
				// of -9 becomes -4.
				float forgiven = xDist > tolerance ? xDist - tolerance :
					xDist < -tolerance ? xDist + tolerance :
					0;
				if (forgiven != 0) {
					worldpos.x -= forgiven;
					gridpos = _grid.WorldPosToGridPos(worldpos);
				}
			}
			DoMoveCursor(gridpos, worldpos);
			_cursorpos = gridpos;
			_mousepos = worldpos;
			UpdateCursor();

			Game.ctx.events.Send(GameEventType.PaintModeCursorMoved, _cursor.id, gridpos);

			return true;
		}

		protected virtual bool ShouldShowPositiveCursor() { return CanPay() && CanPaint(); }

		protected virtual void UpdateCursor() {
			bool positive = ShouldShowPositiveCursor();
			this._cursor.components.sprite.SetColor(GetCursorColor(positive));
		}

		protected virtual Color GetCursorColor(bool enabled) { return enabled ? Color.white : Color.red; }

		protected abstract bool CanPay();

		protected abstract bool CanPaint();

		protected abstract void PayAndPaint();

		protected void PlayPaintSound(bool success) {
			// The first successful paint of the mode plays the start effect and a failure plays
			// the end effect. Any other success plays a random snap effect.
			bool start = success && _paintcount == 0;
			bool end = !success;
			Game.serv.audio.PlayUISFX(GetPaintSound(start, end));
		}

		protected virtual UIEffectType GetPaintSound(bool start, bool end) {
			return start ? UIEffectType.ConstructionStart :
				end ? UIEffectType.ConstructionEnd :
				_rng.PickElement(UIEffects.CONSTRUCTION_SNAP);
		}

		protected virtual void OnFinish(bool successful) {
		}
	}
}
