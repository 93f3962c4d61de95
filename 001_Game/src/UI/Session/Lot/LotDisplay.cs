/*
 * Owns the lot overlay, made of a grid plus a full and a minimized info dialog. Initialize creates
 * these and subscribes to camera movement, camera zoom and lot-bounds changes. Release
 * unsubscribes, hides the display and releases the parts. While the display is showing, camera
 * changes reposition the grid and bounds changes rebuild its rulers. _minimized remembers which
 * info box to restore the next time the display is shown.
 */
using Game.Services;
using Game.Session.Entities;
using Game.Session.Entities.Data;
using Game.Session.Board;
using UnityEngine;
using Game.Util;

namespace Game.UI.Session.Lot
{
public class LotDisplay
{
	public LotDisplay ()
	{
	}

	public void Initialize() {
		_grid = new LotGrid ();
		_grid.Initialize ();
		_info = new LotInfoDialog ();
		_info.Initialize ();
		_infomin = new LotInfoDialogMinimized ();
		_infomin.Initialize ();
		Game.serv.camera.OnCameraPositionChanged.Add (OnCameraMovement);
		Game.serv.camera.OnCameraZoomChanged.Add (OnCameraMovement);
		Game.ctx.board.space.onLotBoundsChanged.Add (OnLotBoundsChanged);
	}

	public void Release() {
		Game.ctx.board.space.onLotBoundsChanged.Remove (OnLotBoundsChanged);
		Game.serv.camera.OnCameraPositionChanged.Remove (OnCameraMovement);
		Game.serv.camera.OnCameraZoomChanged.Remove (OnCameraMovement);
		ShowLotDisplay (false);
		_infomin.Release ();
		_infomin = null;
		_info.Release ();
		_info = null;
		_grid.Release ();
		_grid = null;
	}

	private void OnCameraMovement () {
		if (showing) {
			_grid.RepositionElements ();
		}
	}

	private void OnLotBoundsChanged() {
		if (showing) {
			_grid.RecreateAllRulers ();
		}
	}

	public void Toggle() {
		ShowLotDisplay (!showing);
	}

	public void ShowInfoBox(bool minimized) {
		if (minimized) {
			// Exactly one of the two info boxes is visible, and the choice is remembered for later
			// shows.
			_info.Hide ();
			_infomin.Show ();
		} else {
			_info.Show ();
			_infomin.Hide ();
		}
		_minimized = minimized;
	}

	public void ShowLotDisplay(bool show) {
		bool canvasenabled = UIUtil.FindCanvas ().GetComponent<Canvas> ().enabled;
		// While the main canvas is disabled the request is ignored and showing keeps its old
		// value.
		if (!canvasenabled) return;
		// The grid and dialogs change only on an actual state change, so repeated show or hide
		// calls don't show or hide them again.
		if (show && !showing) {
			_grid.Show ();
			ShowInfoBox (_minimized);
		}
		if (!show && showing) {
			_grid.Hide ();
			_info.Hide ();
			_infomin.Hide ();
		}
		showing = show;
	}
		
	LotGrid _grid;
	LotInfoDialog _info;
	LotInfoDialogMinimized _infomin;

	bool _minimized;
	public bool showing { get; private set; }
}
}
