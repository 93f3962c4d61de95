/*
 * Ad dialog for a vacant space: lists the kinds of tenants that can be advertised for, with each
 * ad's cost, running time or results. Clicking an idle ad pays for it and starts it; clicking a
 * finished one opens its candidate list in the tenants dialog.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Game.Services;
using Game.Services.Settings;
using Game.Session.Entities;
using Game.Session.Sim;
using Game.UI.Session.InfoDialogs;
using Game.Util;

namespace Game.UI.Session.MoveIns {
/// <summary>
/// The HUD updates this dialog every frame through the base Update, so RefreshContents reruns while
/// the dialog is shown. Each row's state, such as an ad's time left, therefore stays live.
/// </summary>
public class MoveInAdDialog : EntityInfoDialog
{
	/// <summary>
	/// deselectOnCancel is true, so cancelling also clears the board selection when the selection
	/// is this space.
	/// </summary>
	public MoveInAdDialog() : base(true, false)
	{
	}

	/// <summary>
	/// Attached to each row so the click handler knows which entry the row currently shows. Rows
	/// are reused, so UpdateEntry reassigns the entry on every refresh.
	/// </summary>
	public class AdEntryContext : MonoBehaviour
	{
		public MoveInsEntry entry;
	}

	override protected GameObject CreateGameObject()
	{
		return UIUtil.MakeUIPrefab(UIPrefab.MoveInsAdDialog, UIUtil.FindCanvas());
	}

	override protected void InitializeGameObject()
	{
		// Closing goes through OnCancel, so the close button also deselects the space.
		UIUtil.GetButton(_go, "Close Button").onClick.AddListener(OnCancel);
		UIUtil.SetScrollRectElasticity(_go, "Scroll View");
		// Starts hidden; RefreshContents later shows or hides the scrollbar depending on the
		// contents.
		UIUtil.GetChild(_go, "Scroll View/Scrollbar").SetActive(false);
	}

	override protected void ReleaseGameObject()
	{
		UIUtil.GetButton(_go, "Close Button").onClick.RemoveAllListeners();
	}

	override protected void RefreshContents()
	{
		Entity e = GetEntity();
		// Closes instead of drawing when the entity is gone, not yet initialized, or no longer an
		// empty space, for example once a tenant has moved in.
		if (e == null || !e.initialized || e.components.emptyspace == null)
		{
			Hide();
			return;
		}

		MoveInsManager man = Game.ctx.sim.moveins;
		MoveInsDefinition def = man.FindDefinitionGivenSpaceTypeAndSize(e);
		// A space type with no ad list is treated as empty, so no rows are filled.
		List<MoveInsEntry> entries = man.FindMoveInsEntryList(def) ?? new List<MoveInsEntry>();

		UIUtil.GetTextMesh(_go, "Title").text = Loc.Get("ui.moveins.adtitle", "name", Loc.Get(e.config.unit.locname));

		GameObject container = UIUtil.GetChild(_go, "Scroll View/Contents");
		// Existing rows are reused and MakeEntry builds any extra rows needed. Row i always
		// mirrors entries[i].
		UIUtil.EnsureEntryCount(container, entries.Count, MakeEntry);
		for (int i = 0; i < entries.Count; i++)
		{
			UpdateEntry(container.transform.GetChild(i).gameObject, entries[i]);
		}
		UIUtil.RepositionScrolledContainerEntries(container);
		UIUtil.ShowOrHideScrollbar(container, UIUtil.GetChild(_go, "Scroll View/Scrollbar"));
	}

	private GameObject MakeEntry()
	{
		GameObject go = UIUtil.MakeUIPrefab(UIPrefab.MoveInsAdEntry);
		AdEntryContext context = go.AddComponent<AdEntryContext>();
		// The closure captures the context, not an entry, so a click acts on whatever entry the
		// row was last given.
		go.GetComponent<Button>().onClick.AddListener(() => { OnEntryClick(context); });
		return go;
	}

	private void UpdateEntry(GameObject item, MoveInsEntry entry)
	{
		MoveInsManager man = Game.ctx.sim.moveins;
		MoveInsEntryStatus status = man.FindSavedStatus(entry.id);
		item.GetComponent<AdEntryContext>().entry = entry;

		string text;
		bool enabled = true;
		// Three states. A finished ad shows its candidate count and stays clickable. A running ad
		// shows its time left and is disabled. An idle ad shows its cost and is enabled only when
		// advertising can start.
		if (status.IsFinishedAdvertising)
		{
			text = Loc.GetPluralized("ui.moveins.adresults", status.candidates.Count, "num", status.candidates.Count);
		}
		else if (status.IsAdvertising)
		{
			enabled = false;
			float mins = status.AdvertisingSecondsLeft() / GameClock.SIM_SECONDS_PER_CALENDAR_MINUTE;
			text = Loc.Get("ui.moveins.adrunning", "time", Loc.TimeSpanMinutes(mins));
		}
		else
		{
			enabled = man.CanStartAdvertising(entry.id) == MoveInsManager.CanStartAdvertisingResult.Success;
			text = Loc.Get("ui.moveins.adcost", "amt", Loc.Money((Money)entry.cost.Evaluate()));
		}

		UIUtil.GetTextMesh(item, "Name").text = Loc.Get(entry.locname);
		UIUtil.GetTextMesh(item, "Description").text = enabled ? text : TextUtil.ColorifyTextMesh(text, TextUtil.TEXT_DISABLED_MOVEIN);
		// Turning off the Button component blocks clicks, while the greyed text shows why.
		item.GetComponent<Button>().enabled = enabled;
	}

	private void OnEntryClick(AdEntryContext ctx)
	{
		Entity e = GetEntity();
		MoveInsManager man = Game.ctx.sim.moveins;
		MoveInsEntryStatus status = man.FindSavedStatus(ctx.entry.id);
		// The status is checked again at click time instead of trusting the row, since it may have
		// changed since the last refresh.
		if (status.IsFinishedAdvertising)
		{
			// The dialog closes first; then the manager is told which ad was picked for this
			// space.
			Hide();
			man.OnAdSelected(e, ctx.entry.id);
		}
		else if (status.IsNotAdvertising && man.CanStartAdvertising(ctx.entry.id) == MoveInsManager.CanStartAdvertisingResult.Success)
		{
			man.StartAdvertising(ctx.entry.id, e);
			// Refreshes at once, so the row switches to the running state without waiting for the
			// next frame.
			RefreshContents();
		}
	}
}
}
