/*
 * Shows the placement info panel while paint mode runs, driven by game events. The start event
 * looks up the entity by id and shows the dialog. Each cursor move swaps the entity if its id
 * changed and then redraws, and the end event hides the panel. RefreshContents asks whichever
 * input mode is on top of the input stack for its title, body and warning flag, so the text
 * follows the active paint mode. The listeners added in Initialize are removed in Release, before
 * the base release.
 */
using Game.Systems.Events;
using Game.Util;
using Game.Session.Entities;
using Game.Session.Input;
using Game.Services.Input;
using Game.Services;

namespace Game.UI.Session.InfoDialogs
{
public class EntityPlacementDialog : EntityInfoDialog
{
	public EntityPlacementDialog () : base(false, true)
	{
	}

	internal override void Initialize ()
	{
		base.Initialize ();
		Game.ctx.events.AddListener (GameEventType.PaintModeAfterStarted, OnStarted);
		Game.ctx.events.AddListener (GameEventType.PaintModeCursorMoved, OnMove);
		Game.ctx.events.AddListener (GameEventType.PaintModeBeforeEnded, OnEnded);
	}

	internal override void Release ()
	{
		Game.ctx.events.RemoveListener (GameEventType.PaintModeAfterStarted, OnStarted);
		Game.ctx.events.RemoveListener (GameEventType.PaintModeCursorMoved, OnMove);
		Game.ctx.events.RemoveListener (GameEventType.PaintModeBeforeEnded, OnEnded);
		base.Release ();
	}
		
	protected override UnityEngine.GameObject CreateGameObject ()
	{
		return UIUtil.MakeUIPrefab (UIPrefab.HUDInfoPlacement, UIUtil.FindCanvas ());
	}

	protected override void InitializeGameObject ()
	{
		// button
		var txt = UIUtil.GetTextMesh (_go, "Cancel Button/Text");
		txt.text = Loc.Get ("button.cancel");
		UIUtil.GetButton (_go, "Cancel Button").onClick.AddListener (OnCancel);

		// body
		var body = UIUtil.GetTextMesh (_go, "Body");
		body.text = string.Empty;
	}

	protected override void ReleaseGameObject ()
	{
		UIUtil.GetButton (_go, "Cancel Button").onClick.RemoveAllListeners ();
	}

	protected override void RefreshContents ()
	{
		string title = string.Empty;
		string body = string.Empty;
		bool warning = false;

		// If the top mode is not a paint mode, title and body stay empty, warning stays false, and
		// only the footer is shown on the white tape.
		var mode = Game.serv.input.Peek () as AbstractPaintInputMode;
		if (mode != null) {
			mode.GetInfoText (out title, out body, out warning);
		}

		body += Loc.Get ("ui.placing.footer");

		// The two tape backgrounds are exclusive: a warning shows yellow, otherwise white.
		UIUtil.GetChild(_go, "BG Tape Yellow").SetActive (warning);
		UIUtil.GetChild(_go, "BG Tape White").SetActive (!warning);
		UIUtil.GetTextMesh (_go, "Title").text = title;
		UIUtil.GetTextMesh (_go, "Body").text = body;
	}

	public override void OnCancel ()
	{
		// Going back to the default input mode ends painting before the base cancel runs.
		DefaultInputMode.Start (false);
		base.OnCancel ();
	}

	private void OnStarted(GameEvent gev) {
		var entity = Game.ctx.entityman.Find (gev.eid);
		Show (entity);
	}

	private void OnMove(GameEvent gev) {
		// update all if the controller changed
		if (gev.eid != _eid) {
			var entity = Game.ctx.entityman.Find (gev.eid);
			SetEntity (entity);
		}
		RefreshContents ();
	}

	private void OnEnded(GameEvent gev) {
		Hide ();
	}
}
}
