/*
 * Base of the HUD dialogs about one entity (unit, peep, placement, move-ins). It keeps the entity
 * by id, opens for an entity, refreshes its contents while shown and, when the dialog belongs to
 * the board selection, cancelling it also deselects the entity.
 */
using Game.Session.Entities;

namespace Game.UI.Session.InfoDialogs
{
public abstract class EntityInfoDialog : BaseDialog, ICancelableHudDialog
{
	protected int _eid;
	private bool _deselectOnCancel;

	public EntityInfoDialog (bool deselectOnCancel, bool silent) : base(silent)
	{
		_deselectOnCancel = deselectOnCancel;
	}

	/// Fills the dialog from the current entity; runs on show, on entity change and each frame the
	/// HUD updates it.
	protected abstract void RefreshContents ();

	public Entity GetEntity ()
	{
		return _eid == 0 ? null : Game.ctx.entityman.Find (_eid);
	}

	/// Opens the dialog for this entity; a different entity rebuilds a dialog already showing.
	public void Show (Entity e)
	{
		int eid = e == null ? 0 : e.id;
		if (showing && eid != _eid) {
			Hide ();
		}
		_eid = eid;
		Show ();
		if (showing) {
			RefreshContents ();
		}
	}

	public void SetEntity (Entity e)
	{
		if (showing) {
			Show (e);
		} else {
			_eid = e == null ? 0 : e.id;
		}
	}

	/// Refreshes while shown; a dialog whose entity is gone closes.
	internal void Update ()
	{
		if (!showing) {
			return;
		}
		if (GetEntity () == null) {
			Hide ();
		} else {
			RefreshContents ();
		}
	}

	public bool CanCancel ()
	{
		return showing;
	}

	public virtual void OnCancel ()
	{
		// Deselecting closes the dialog through the entity's selection handler.
		if (_deselectOnCancel && Game.ctx.board.selected != null && Game.ctx.board.selected.id == _eid) {
			Game.ctx.board.DoDeselectAll ();
		}
		Hide ();
	}
}
}
