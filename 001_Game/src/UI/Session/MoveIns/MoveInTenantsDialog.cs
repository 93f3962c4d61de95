/*
 * Shows the candidate tenants for one advertised move-in entry on an empty-space entity, and lets
 * the player move one in, decline them all, or go back to the ads. Show stores the entry id and
 * the instant flag, then shows the dialog. InitializeGameObject wires the buttons, the cash
 * listener and the tenant mouse-over, and ReleaseGameObject undoes that wiring. RefreshContents
 * checks that the entity is still a valid empty space, and RefreshTenantList rebuilds one row per
 * candidate from the manager's saved status. Each row carries a TenantEntryContext, which the
 * click handler and the mouse-over read.
 */
using TMPro;

using UnityEngine;
using UnityEngine.UI;

using Game.Services;
using Game.Services.Settings;
using Game.Session;
using Game.Session.Sim;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Data;
using Game.Session.Entities.Config;
using Game.UI.MouseOvers;
using Game.UI.Session.InfoDialogs;
using Game.Util;

using System.Collections.Generic;

namespace Game.UI.Session.MoveIns {
public class MoveInTenantsDialog : EntityInfoDialog
{
    /// <summary>
    /// Entry id of the advertisement being shown. OnHide sets it to null, which makes
    /// RefreshTenantList do nothing.
    /// </summary>
    protected string _entryid;
	/// <summary>
	/// Selects the residential prefabs for both the dialog and its rows.
	/// </summary>
	protected bool _instant;
    
    public MoveInTenantsDialog() : base(true, false)
    {
    }

    //
    // Overrides
    //

    override protected GameObject CreateGameObject()
    {
		UIPrefab prefab = _instant ? UIPrefab.MoveInsTenantsDialogResidential : UIPrefab.MoveInsTenantsDialog;
        return UIUtil.MakeUIPrefab(prefab, UIUtil.FindCanvas());
    }

    override protected void InitializeGameObject()
    {
		// Unsubscribed in ReleaseGameObject, so the handler only runs while the object exists.
		Game.ctx.sim.player.OnCashChange.Add(OnCashChange);

		UIUtil.GetButton(_go, "Close Button").onClick.AddListener(OnCancel);
		UIUtil.GetButton(_go, "Decline Button").onClick.AddListener(OnDecline);
		UIUtil.GetTextMesh(_go, "Decline Button/Text").text = Loc.Get("ui.moveins.decline");

		UIUtil.GetButton(_go, "Back Button").onClick.AddListener(OnBack);
		UIUtil.GetTextMesh(_go, "Back Button/Text").text = Loc.Get("ui.moveins.back");

		UIUtil.SetScrollRectElasticity(_go, "Scroll View");
		UIUtil.GetChild(_go, "Scroll View/Scrollbar").SetActive(false);
		
		// One mouse-over instance serves every tenant row and finds its row through the
		// TenantEntryContext on the hovered object.
		Game.serv.mouseovers.Register(MouseOverType.MoveInsTenantsEntry, new MoveInTenantsMouseOver());

		RefreshContents();
    }

    override protected void ReleaseGameObject()
    {
		Game.serv.mouseovers.Unregister(MouseOverType.MoveInsTenantsEntry);

		UIUtil.GetButton(_go, "Back Button").onClick.RemoveAllListeners();
		UIUtil.GetButton(_go, "Decline Button").onClick.RemoveAllListeners();
		UIUtil.GetButton(_go, "Close Button").onClick.RemoveAllListeners();

		Game.ctx.sim.player.OnCashChange.Remove(OnCashChange);

    }

	public void Show(Entity e, string entryid, bool instant)
	{
		// Both fields are assigned before Show(e), because CreateGameObject and MakeEntry read
		// _instant to pick prefabs and RefreshTenantList reads _entryid.
		_entryid = entryid;
		_instant = instant;
		
		Show(e);

		if (!instant)
		{
			// In the non-instant case the dialog is moved to the start of its siblings and the
			// list is scrolled to the top, where a scrollbar value of 1 means the top.
			_go.transform.SetAsFirstSibling();
			UIUtil.GetChild(_go, "Scroll View/Scrollbar").GetComponent<Scrollbar>().value = 1;
		}
	}

    override public void OnShow()
    {
        base.OnShow();
    }

    override public void OnHide()
    {
        base.OnHide();

		_entryid = null;
    }

	/// <summary>
	/// Cash changes re-run RefreshContents so that each row's CanMoveIn result and text are
	/// recomputed; nothing happens while the dialog is hidden.
	/// </summary>
	private void OnCashChange(Money previous, Money current)
	{
		if (showing)
			RefreshContents();
	}
	
    override protected void RefreshContents()
    {
		Entity e = GetEntity();
		// The entity counts as invalid when it is missing, not yet initialized, or no longer has
		// an empty-space component.
		if ((e == null) || (!e.initialized) || (e.components.emptyspace == null))
		{
			// OK, so that this doesn't pop up on-top of the new entities in an instant-move scenario, let's delay the
			// invalid check by one frame, which should be enough to get the new entities in...
			Game.serv.sequencer.CallNextFrame(() => {
				if (showing)
					OnCancel();
			});
			
			return;
		}

		RefreshTenantList();
    }

    private void RefreshTenantList()
    {
		MoveInsManager man = Game.ctx.sim.moveins;

		if (_entryid == null) // Could have been canceled by tutorial or something
			return;

		Entity e = GetEntity();
		MoveInsEntryStatus mes = man.FindSavedStatus(_entryid);
		// When the entry is no longer advertising, the rows stay as they were last drawn.
		if (mes.IsNotAdvertising)
			return;

		List<UnitInstanceData> units = mes.candidates;
		int count = mes.candidates.Count;

		MoveInsDefinition mid = man.FindDefByEntryId(_entryid);
		// Instant definitions use their own title and never offer Decline. Ad-based entries show a
		// pluralized title and hide Decline while any tutorial runs.
		if (mid.instant != null)
		{
			UIUtil.GetTextMesh(_go, "Title").text = Loc.Get(mid.instant.title, "name", Loc.Get(e.config.unit.locname));
			UIUtil.GetChild(_go, "Decline Button").SetActive(false);
		}
		else
		{
			MoveInsEntry moveinsentry = man.FindEntry(mid, _entryid);
			// A missing entry leaves the "type" argument empty instead of failing.
			string entryname = moveinsentry == null ? string.Empty : Loc.Get(moveinsentry.locname);
			UIUtil.GetTextMesh(_go, "Title").text = Loc.GetPluralized("ui.moveins.adready", count,
				"name", Loc.Get(e.config.unit.locname),
				"type", entryname);
			UIUtil.GetChild(_go, "Decline Button").SetActive(!Game.serv.tutorial.IsAnyRunning);
		}

		GameObject container = UIUtil.GetChild(_go, "Scroll View/Contents");
		// Makes the container hold exactly count children, creating the missing ones with
		// MakeEntry. Child i is then paired with candidates[i]; for example, three candidates fill
		// children 0, 1 and 2.
		UIUtil.EnsureEntryCount(container, count, () => {
			return MakeEntry();
		});

		for (int i = 0; i < count; i++)
		{
            UpdateEntry(e, mid, container, units, i);
		}

		UIUtil.RepositionScrolledContainerEntries(container);
		UIUtil.ShowOrHideScrollbar(container, UIUtil.GetChild(_go, "Scroll View/Scrollbar"));
    }
	
    private GameObject MakeEntry()
    {
		// The prefab follows _instant, so rows match the dialog variant chosen in
		// CreateGameObject.
		UIPrefab prefab = _instant ? UIPrefab.MoveInsTenantEntryResidential : UIPrefab.MoveInsTenantEntry;
        GameObject go = UIUtil.MakeUIPrefab(prefab);
		TenantEntryContext context = go.AddComponent<TenantEntryContext>();
        // The lambda captures the row's own context, and UpdateEntry rewrites that context on each
        // refresh, so a click always acts on the row's current candidate.
        go.GetComponent<Button>().onClick.AddListener(() => { OnEntryClick(context); });
        return go;
    }

	/// <summary>
	/// The rent is the market rate at the grid position where the empty-space entity is placed. The
	/// mouse-over reuses this with a different localization key.
	/// </summary>
	static public string GetRentOrRevsString(UnitInstanceData unit, Entity emptyspace, string lockey)
	{
		GridPos pos = emptyspace.components.placement.GetGridPosition();
		Money rentpmt = UnitConfig.GetRentMarketRate(pos, unit);
		return Loc.Get(lockey, "amt", Loc.Money(rentpmt));
	}

    private void UpdateEntry(Entity e, MoveInsDefinition def, GameObject container, List<UnitInstanceData> candidates, int i)
    {
		UnitInstanceData unit = candidates[i];
        GameObject item = container.transform.GetChild(i).gameObject;

		MoveInsManager man = Game.ctx.sim.moveins;
		// Candidates that cannot move in get a disabled button, so OnEntryClick only ever fires
		// for eligible rows.
		bool movein = man.CanMoveIn(unit, e);

		item.GetComponent<Button>().enabled = movein;

		bool instant = (def.instant != null);

		if (movein)
		{
			UIUtil.GetTextMesh(item, "Name").text = unit.name ?? string.Empty;
			UIUtil.GetTextMesh(item, "Description").text = instant ? string.Empty : Loc.Get("ui.moveins.resultyes");
			UIUtil.GetTextMesh(item, "Cost").text = GetRentOrRevsString(unit, e, "ui.moveins.pays");
		}
		else
		{
			// Ineligible rows show grey text and a cross in place of the rent.
			string txt = instant ? Loc.Get("ui.moveins.resultno.res") : Loc.Get("ui.moveins.resultno");
			UIUtil.GetTextMesh(item, "Name").text = TextUtil.ColorifyTextMesh(unit.name ?? string.Empty, TextUtil.TEXT_DISABLED_MOVEIN);
			UIUtil.GetTextMesh(item, "Description").text = TextUtil.ColorifyTextMesh(txt, TextUtil.TEXT_DISABLED_MOVEIN);
			UIUtil.GetTextMesh(item, "Cost").text = Loc.Get("ui.icon.cross");
		}

		// The context is filled in for both eligible and ineligible rows, so the mouse-over can
		// still explain a rejected candidate.
		TenantEntryContext context = item.GetComponent<TenantEntryContext>();
		context.unitdata = unit;
		context.eid = e.id;
		context.def = def;
    }

	public class TenantEntryContext : MonoBehaviour
	{
		public int eid;
		public MoveInsDefinition def;
		public UnitInstanceData unitdata;
	}

    private void OnEntryClick(TenantEntryContext ctx)
    {
		Entity e = GetEntity();
		MoveInsManager man = Game.ctx.sim.moveins;
		// Passes the definition stored in the row together with the dialog's current entry id and
		// entity.
		Entity newtenant = man.PerformMoveIn(ctx.def, _entryid, ctx.unitdata, e);
    }

	private void OnDecline()
	{
		MoveInsManager man = Game.ctx.sim.moveins;
		Entity e = GetEntity();
		man.DeclineAllCandidates(e, _entryid);
	}

	private void OnBack()
	{
		MoveInsManager man = Game.ctx.sim.moveins;
		Entity e = GetEntity();
		man.OnReturnToAds(e);
	}

}
}
