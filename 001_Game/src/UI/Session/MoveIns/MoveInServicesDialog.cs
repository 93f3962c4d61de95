/*
 * Services dialog: lists the service tenants of one service type from the economy settings, with
 * their placement cost; picking an affordable one whose requirements are met starts moving it in.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Game.Services;
using Game.Services.Settings;
using Game.Session.Entities.Config;
using Game.Session.Sim;
using Game.Util;

namespace Game.UI.Session.MoveIns {
/// <summary>
/// Not tied to an entity. Its CanCancel and OnCancel let the HUD's cancel order close it like the
/// other dialogs.
/// </summary>
public class MoveInServicesDialog : BaseDialog, ICancelableHudDialog
{
	/// <summary>
	/// Set by ShowType and read by RefreshContents and the row updates.
	/// </summary>
	private ServicesDefinition _def;

	public MoveInServicesDialog() : base(false)
	{
	}

	/// <summary>
	/// Per-row link to the detail the row shows; it is reassigned on each refresh because rows are
	/// reused.
	/// </summary>
	public class ServiceEntryContext : MonoBehaviour
	{
		public ServicesDefinitionDetail detail;
	}

	/// <summary>
	/// Opens the list for the given type; a type with no definition logs and shows nothing.
	/// </summary>
	public void ShowType(ServiceType type)
	{
		List<ServicesDefinition> all = Game.serv.globals.settings.economy.services;
		// Takes the first definition whose service type matches; any later ones for the same type
		// are ignored.
		_def = all.Find(d => d.servicetype == type);
		if (_def == null)
		{
			Logger.Warning("No services defined for type " + type);
			return;
		}
		Show();
		RefreshContents();
	}

	protected override GameObject CreateGameObject()
	{
		return UIUtil.MakeUIPrefab(UIPrefab.MoveInsServicesDialog, UIUtil.FindCanvas());
	}

	protected override void InitializeGameObject()
	{
		UIUtil.GetButton(_go, "Close Button").onClick.AddListener(OnCancel);
		UIUtil.SetScrollRectElasticity(_go, "Scroll View");
		// Whether a row is affordable depends on cash, so every cash change re-evaluates the rows.
		// The listener is removed in ReleaseGameObject.
		Game.ctx.sim.player.OnCashChange.Add(OnCashChange);
	}

	protected override void ReleaseGameObject()
	{
		Game.ctx.sim.player.OnCashChange.Remove(OnCashChange);
		UIUtil.GetButton(_go, "Close Button").onClick.RemoveAllListeners();
	}

	private void OnCashChange(Money before, Money after)
	{
		RefreshContents();
	}

	public void RefreshContents()
	{
		// Cash changes arrive even while the dialog is hidden; this guard skips the rebuild until
		// it is shown again.
		if (!showing)
		{
			return;
		}
		UIUtil.GetTextMesh(_go, "Title").text = Loc.Get(_def.locname);

		GameObject container = UIUtil.GetChild(_go, "Scroll View/Contents");
		UIUtil.EnsureEntryCount(container, _def.entries.Count, MakeEntry);
		for (int i = 0; i < _def.entries.Count; i++)
		{
			UpdateEntry(container.transform.GetChild(i).gameObject, _def.entries[i]);
		}
		UIUtil.RepositionScrolledContainerEntries(container);
		UIUtil.ShowOrHideScrollbar(container, UIUtil.GetChild(_go, "Scroll View/Scrollbar"));
	}

	private GameObject MakeEntry()
	{
		GameObject go = UIUtil.MakeUIPrefab(UIPrefab.MoveInsServicesDialogEntry);
		ServiceEntryContext context = go.AddComponent<ServiceEntryContext>();
		go.GetComponent<Button>().onClick.AddListener(() => { OnEntryClick(context); });
		return go;
	}

	private bool CanPick(ServicesDefinitionDetail detail, out Money cost)
	{
		EntityTemplate template = Game.ctx.entityman.FindTemplate(detail.template);
		// The cost is zero when the template or its unit is missing. A missing template still
		// fails the check below, but a template without a unit is treated as free.
		cost = template == null || template.unit == null ? (Money)0 : (Money)template.unit.buildcost.EvaluateGameStateOnly();
		// A row is pickable only when all three hold: the template exists, the requirements are
		// met and the player can spend the cost.
		return template != null && detail.reqs.AllSatisfied() && Game.ctx.sim.player.CanSpend(cost);
	}

	private void UpdateEntry(GameObject item, ServicesDefinitionDetail detail)
	{
		item.GetComponent<ServiceEntryContext>().detail = detail;
		Money cost;
		bool valid = CanPick(detail, out cost);
		string name = Loc.Get(detail.locname);
		UIUtil.GetTextMesh(item, "Text").text = valid ? name : TextUtil.ColorifyTextMesh(name, TextUtil.TEXT_DISABLED_MOVEIN);
		// Rows that can't be picked show a lock icon instead of a price.
		UIUtil.GetTextMesh(item, "Cost").text = valid ? Loc.Get("ui.services.place", "cost", Loc.Money(cost)) : Loc.Get("ui.icon.lock");
		item.GetComponent<Button>().enabled = valid;
	}

	private void OnEntryClick(ServiceEntryContext ctx)
	{
		Money cost;
		// Checked again at click time, since cash or requirements may have changed since the row
		// was drawn. The template is then looked up afresh for the move-in.
		if (CanPick(ctx.detail, out cost))
		{
			Game.ctx.sim.moveins.StartMovingInService(Game.ctx.entityman.FindTemplate(ctx.detail.template));
		}
	}

	public bool CanCancel()
	{
		return showing;
	}

	/// <summary>
	/// Only hides the dialog; unlike the entity dialogs, there is no board selection to clear.
	/// </summary>
	public void OnCancel()
	{
		Hide();
	}
}
}
