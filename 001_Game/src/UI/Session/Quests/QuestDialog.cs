/*
 * Lists quests in two scroll views: the left one holds active quests and the right one holds
 * quests that are neither active nor completed. RefreshContents destroys every row, rebuilds both
 * lists from the quest settings, and then sets each quest row's icon, status text, button and
 * image. Quest completion and accepting a quest both trigger a full rebuild. Quest progress only
 * refreshes the open tooltip. The game clock is paused while the dialog is shown.
 */
using TMPro;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using System;
using System.Collections.Generic;

using Game.Services;
using Game.Services.Settings;
using Game.UI.MouseOvers;
using Game.Session.Quests;
using Game.Session;
using Game.Session.Sim;
using Game.Util;


namespace Game.UI.Session.Quests {
/// <summary>
/// Attached only to quest rows and not to text rows, so a missing component marks a text row. The
/// mouse-over reads the definition from it.
/// </summary>
public class QuestEntryContext : MonoBehaviour
{
	/// <summary>
	/// Set when the row is built, from IsQuestEntryAvailable being false.
	/// </summary>
	public bool locked;
	public QuestDefinition def;
}

public class QuestDialog : BaseDialog, ICancelableHudDialog
{
	GameObject _leftSV;
	GameObject _rightSV;

	private QuestManager manager { get { return Game.ctx.quest; } }
	
	public QuestDialog() : base(false)
	{
	}

	protected override GameObject CreateGameObject()
	{
		return UIUtil.MakeUIPrefab(UIPrefab.QuestDialog, UIUtil.FindCanvas());
	}

	protected override void InitializeGameObject()
	{
		_leftSV = UIUtil.GetChild(_go, "Panel/Scroll View Left");
		_rightSV = UIUtil.GetChild(_go, "Panel/Scroll View Right");
		UIUtil.GetButton(_go, "Panel/Close Button").onClick.AddListener(OnClose);

		UIUtil.GetTextMesh(_go, "Panel/Title").text = Loc.Get("ui.quests.title");
		// The description shows the maximum number of active quests.
		UIUtil.GetTextMesh(_go, "Panel/Description").text = Loc.Get("ui.quests.description", "num", manager.activeQuestsMax);

		RefreshContents();

		Game.serv.mouseovers.Register(MouseOverType.QuestEntry, new QuestEntryMouseOver());

		manager.onQuestProgress.Add(OnQuestProgress);
		manager.onQuestComplete.Add(OnQuestComplete);

		UIUtil.SetScrollRectElasticity(_leftSV);
		UIUtil.SetScrollRectElasticity(_rightSV);
	}

	protected override void ReleaseGameObject()
	{
		RemoveAllEntries(_leftSV);
		RemoveAllEntries(_rightSV);

		manager.onQuestProgress.Remove(OnQuestProgress);
		manager.onQuestComplete.Remove(OnQuestComplete);

		Game.serv.mouseovers.Unregister(MouseOverType.QuestEntry);
		
		UIUtil.GetButton(_go, "Panel/Close Button").onClick.RemoveAllListeners();

		_leftSV = _rightSV = null;
	}
	
    private void OnClose()
    {
		Hide();
    }

	public void RefreshContents()
	{
		// Closes any open quest tooltip before its row is destroyed and rebuilt.
		Game.serv.mouseovers.OnMouseOut(MouseOverType.QuestEntry); // full repaint

		RegenerateEntries(manager.settings);
		
		RefreshEntriesVisualState(_leftSV);
		RefreshEntriesVisualState(_rightSV);
	}

	private void OnEntryClick(GameObject entry)
	{
		QuestEntryContext entrycontext = entry.GetComponent<QuestEntryContext>();
		// Starts the quest, then rebuilds so the quest moves to the left list and the cap state is
		// applied to every row.
		manager.StartQuest(entrycontext.def.id);
		RefreshContents();
	}
	
	override public void OnShow()
	{
		base.OnShow();

		// Pause and Unpause receive the same object, so this dialog's pause is matched when it
		// hides.
		Game.ctx.clock.Pause(this);
	}

	override public void OnHide()
	{
		base.OnHide();

		Game.serv.mouseovers.OnMouseOut(MouseOverType.QuestEntry);

		Game.ctx.clock.Unpause(this);
	}

	public bool CanCancel()
	{
		return true;
	}

	public void OnCancel()
	{
		OnClose();
	}

	/// <summary>
	/// Progress changes only the tooltip's goal text, so the rows are not rebuilt.
	/// </summary>
	private void OnQuestProgress(QuestActiveRecord record)
	{
		Game.serv.mouseovers.OnRefreshRequest(MouseOverType.QuestEntry);
	}

	private void OnQuestComplete(QuestCompletedRecord record)
	{
		RefreshContents();
	}

	private void RemoveAllEntries(GameObject scrollview)
	{
		GameObject container = UIUtil.GetChild(scrollview, "Contents");
		// Each child is detached before Destroy. Unity's Destroy takes effect later in the frame,
		// so without the detach childCount would not drop and the loop would never end.
		while (container.transform.childCount > 0)
		{
            GameObject item = container.transform.GetChild(container.transform.childCount - 1).gameObject;
            item.transform.SetParent(null);
            UnityEngine.Object.Destroy(item);
		}
	}

	private void RegenerateEntries(QuestSettings settings)
	{
		RemoveAllEntries(_leftSV);
		RemoveAllEntries(_rightSV);

		List<QuestDefinition> active;
		List<QuestDefinition> inactive;
		FilterQuestsByActive(settings.items, out active, out inactive);

		RegenerateEntriesOfType(active, _leftSV, true);
		RegenerateEntriesOfType(inactive, _rightSV, false);
	}

	private void RegenerateEntriesOfType(List<QuestDefinition> defs, GameObject scrollView, bool active)
	{
        // Each list starts with a header text row.
        string haskey = active ? "ui.quests.hasactive" : "ui.quests.haslocked";

		GameObject container = UIUtil.GetChild(scrollView, "Contents");
		GameObject scrollbar = UIUtil.GetChild(scrollView, "Scrollbar");
		AddTextEntry(container, Loc.Get(haskey));

		// The "none" text appears only when the list is empty. If every quest in a non-empty list
		// is hidden, the view shows just the header.
		if (defs.Count == 0)
		{
			AddTextEntry(container, Loc.Get(active ? "ui.quests.noneactive" : "ui.quests.noneinactive"));
		}

		foreach (QuestDefinition def in defs)
		{
			// Quests that are not visible get no row. Visible but unavailable quests get a locked
			// row.
			if (manager.IsQuestEntryVisible(def))
			{
				bool locked = !manager.IsQuestEntryAvailable(def);
				AddQuestEntry(container, def, locked);
			}
		}
		
		UIUtil.RepositionScrolledContainerEntries(container);
		UIUtil.ShowOrHideScrollbar(container, scrollbar);
	}

	private void FilterQuestsByActive(List<QuestDefinition> source, out List<QuestDefinition> active, out List<QuestDefinition> inactive)
	{
        active = new List<QuestDefinition>();
        inactive = new List<QuestDefinition>();
		// Completed quests appear in neither list. Every other quest goes into exactly one of the
		// two lists.
		foreach (QuestDefinition def in source)
		{
			if (manager.IsQuestCompleted(def.id))
				continue;

			bool isactive = manager.IsQuestActive(def.id);
			if (isactive)
				active.Add(def);
			else
				inactive.Add(def);
		}
	}
	
	private void AddTextEntry(GameObject container, string text)
	{
		GameObject textgo = UIUtil.MakeUIPrefab(UIPrefab.QuestEntryDescription, container);
		UIUtil.GetTextMesh(textgo, "Text").text = text;
	}
	
	private void AddQuestEntry(GameObject container, QuestDefinition def, bool locked)
	{
		GameObject entry = UIUtil.MakeUIPrefab(UIPrefab.QuestEntryQuest, container);
		QuestEntryContext entrycontext = entry.AddComponent<QuestEntryContext>();
		entrycontext.def = def;
		entrycontext.locked = locked;

		Button button = UIUtil.GetButton(entry, "Accept Button");

		button.onClick.AddListener(() => {
			OnEntryClick(entry);
		});
	}

	private void RefreshEntriesVisualState(GameObject scrollView)
	{
		GameObject container = UIUtil.GetChild(scrollView, "Contents");
		Transform parent = container.transform;
		// Read once per pass, because reaching the cap locks every inactive row, including
		// unlocked ones.
		bool isatcap = manager.isAtActiveQuestCap;
		for (int i = 0, icount = parent.childCount; i < icount; i++)
		{
            GameObject item = parent.GetChild(i).gameObject;
            QuestEntryContext entrycontext = item.GetComponent<QuestEntryContext>();
			if (entrycontext != null)
			{
				TextMeshProUGUI icon = UIUtil.GetTextMesh(item, "Icon");
				TextMeshProUGUI txtname = UIUtil.GetTextMesh(item, "Name");
				TextMeshProUGUI txtstatus = UIUtil.GetTextMesh(item, "Status");

				bool isactive = manager.IsQuestActive(entrycontext.def.id);
				Button button = UIUtil.GetButton(item, "Accept Button");
				// Signing is offered only when the quest is unlocked, not active, and the cap has
				// not been reached. This single flag drives the icon, the text, the button and the
				// image.
				bool allowfuturecompletion = (!entrycontext.locked) && (!isactive) && !(isatcap);
				txtname.text = Loc.Get(entrycontext.def.locname);
				// Active rows show a check, signable rows show no icon, and all other rows show a
				// cross.
				icon.text = isactive ? Loc.Get("ui.icon.check") : (allowfuturecompletion ? string.Empty : Loc.Get("ui.icon.cross"));

				if (isactive)
				{
					txtstatus.text = Loc.Get("ui.quests.active", "percent", Loc.Percentage(manager.ProduceActiveQuestProgress(entrycontext.def.id)));
				}
				else
				{
					// The reward shown is the sum of the start and end cash; for example, 100 and
					// 400 show as 500.
					string money = Loc.Money((Money)(entrycontext.def.startcash + entrycontext.def.endcash));
					txtstatus.text = Loc.Get(allowfuturecompletion ? "ui.quests.reward" : "ui.quests.reward.locked", "amt", money);
				}
				
				// Active quests hide the button. Rows that cannot be signed keep it visible but
				// not interactable.
				button.gameObject.SetActive(!isactive);
				button.interactable = allowfuturecompletion; // fade
				
				string signtext = allowfuturecompletion ? Loc.Get("ui.quests.button.sign") : TextUtil.ColorifyTextMesh(Loc.Get("ui.quests.button.locked"), TextUtil.TEXT_DISABLED_COLOR);
				UIUtil.GetButtonTextMesh(button).text = signtext;
				
				GameObject images = UIUtil.GetChild(item, "Images");
				// Every image variant is hidden first, then only the one matching the state is
				// shown: "Signed", "Unsigned" or "Locked".
				UIUtil.WalkChildren(images, (imgtr) => { imgtr.gameObject.SetActive(false); }, false);
				GameObject config = UIUtil.GetChild(images, isactive ? "Signed" : (allowfuturecompletion ? "Unsigned" : "Locked"));
				config.SetActive(true);
			}
		}
	}
}
}
