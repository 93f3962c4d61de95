/*
 * Builds and keeps up the consultant popup, with one column per consultant definition from the
 * economy settings. Each column has a category image, status text and a row of upgrade buttons.
 * InitializeGameObject creates the columns and tags each column and button with context
 * components, which the hover tooltip also reads. It then subscribes to upgrade, cash and token
 * changes, and each of these redraws every column through RefreshContents. ReleaseGameObject
 * removes those subscriptions and the mouse-over registration, and clicking a button asks the
 * consultant manager to pay for and activate its upgrade.
 */
using Game.Session.Sim;
using Game.Services;
using Game.Services.Settings;
using Game.UI.MouseOvers;
using Game.UI.Session.Consultants;
using Game.Util;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Game.UI.Session.Consultants.ConsultantCardTrigger;

namespace Game.UI.Popups
{
	public class ConsultantPopup : BasePopup
	{
		/// <summary>
		/// Attached to each column so that RefreshContents and the hover tooltip can recover the
		/// column's consultant definition from the GameObject alone.
		/// </summary>
		public class CategoryContext : MonoBehaviour
		{
			public ConsultantDefinition def;
		}

		/// <summary>
		/// Attached to each upgrade button; up stays null on buttons beyond the definition's
		/// upgrade list.
		/// </summary>
		public class UpgradeContext : MonoBehaviour
		{
			public ConsultantDefinition def;
			public ConsultantUpgradeDefinition up;
		}

		/// <summary>
		/// Set in InitializeGameObject and cleared in ReleaseGameObject, so the refresh and click
		/// handlers depend on running between those two calls.
		/// </summary>
		private ConsultantManager _ctrl;

		protected override GameObject CreateAndAttachGameObject()
		{
			return UIUtil.MakeUIPrefab(UIPrefab.ConsultantPopup, UIUtil.FindCanvas());
		}

		protected override void InitializeGameObject()
		{
			_ctrl = Game.ctx.sim.consultants;

			// The tooltip registered here reads the CategoryContext and UpgradeContext components
			// added in InitializeContents.
			Game.serv.mouseovers.Register(MouseOverType.ConsultantPopupEntry, new ConsultantMouseOver());

			UIUtil.GetButton(_go, "Panel/Close Button").onClick.SetListener(Close);

			UIUtil.GetTextMesh(_go, "Panel/Title").text = Loc.Get("cons.title");
			UIUtil.GetTextMesh(_go, "Panel/Description").text = Loc.Get("cons.description");

			GameObject columns = UIUtil.GetChild(_go, "Panel/Columns");
			List<ConsultantDefinition> defs = Game.serv.globals.settings.economy.consultants;
			UIUtil.EnsureEntryCount(columns, defs.Count, MakeColumn);

			// Contents are initialized before the first refresh because RefreshContents reads the
			// CategoryContext components added there.
			InitializeContents(columns);
			RefreshContents();

			// Each subscription here has a matching Remove in ReleaseGameObject, done in reverse
			// order.
			_ctrl.onUpgradesChanged.Add(OnUpgradesChange);
			Game.ctx.sim.player.OnCashChange.Add(OnCashChange);
			Game.ctx.sim.player.OnTokenChange.Add(OnTokenChange);
		}

		protected override void ReleaseGameObject()
		{
			Game.ctx.sim.player.OnTokenChange.Remove(OnTokenChange);
			Game.ctx.sim.player.OnCashChange.Remove(OnCashChange);
			_ctrl.onUpgradesChanged.Remove(OnUpgradesChange);

			UIUtil.GetButton(_go, "Panel/Close Button").onClick.RemoveAllListeners();

			Game.serv.mouseovers.Unregister(MouseOverType.ConsultantPopupEntry);

			_ctrl = null;
		}

		private GameObject MakeColumn()
		{
			var column = UIUtil.MakeUIPrefab(UIPrefab.ConsultantColumn);
			UIUtil.AttachSFXToAllButtons(column);
			return column;
		}

		private void InitializeContents(GameObject columns)
		{
			List<ConsultantDefinition> defs = Game.serv.globals.settings.economy.consultants;
			Transform columnstrans = columns.transform;
			// Column i is paired with defs[i], so there must be no more columns than definitions.
			for (int i = 0; i < columnstrans.childCount; i++)
			{
				GameObject column = columnstrans.GetChild(i).gameObject;

				var categoryctx = column.AddComponent<CategoryContext>();
				categoryctx.def = defs[i];

				var column_trigger = column.AddComponent<ConsultantCardTrigger>();
				column_trigger.index = i;
				column_trigger.available = false;
				column_trigger.parent = this;

				Transform imagestrans = UIUtil.GetChild(column, "Images").transform;
				for (int j = 0; j < imagestrans.childCount; j++)
				{
					GameObject image = imagestrans.GetChild(j).gameObject;
					// Every column carries all category images and shows only the one at its own
					// index; for example, the third column shows image 2.
					image.SetActive(j == i);
				}
				
				// The column holds a button for each upgrade.
				if (categoryctx.def.upgrades.Count > 0)
				{
					UIUtil.GetChild(column, "Buttons").transform.GetChild(categoryctx.def.upgrades.Count - 1);
				}
				ForEachButton(column, (button, buttonindex) =>
				{
					var upctx = button.AddComponent<UpgradeContext>();

					// With 2 upgrades and 4 buttons, buttons 0 and 1 get upgrades while buttons 2
					// and 3 keep a null up, which RefreshColumnButtons draws blank and disabled.
					bool hasup = categoryctx.def.upgrades != null && buttonindex < categoryctx.def.upgrades.Count;
					upctx.def = categoryctx.def;
					upctx.up = !hasup ? null : categoryctx.def.upgrades[buttonindex];
					
					// The lambda captures this button's own upctx, so each listener activates its
					// own upgrade.
					button.GetComponent<Button>().onClick.AddListener(() => OnUpgradeClick(upctx));
				});
			}
		}

		private void ForEachButton(GameObject column, Action<GameObject, int> action)
		{
			Transform buttonstrans = UIUtil.GetChild(column, "Buttons").transform;
			int numbuttons = buttonstrans.childCount;
			for(int j = 0; j < numbuttons; j++)
			{
				GameObject button = buttonstrans.GetChild(j).gameObject;
				action(button, j);
			}
		}
		
		private void OnCashChange(Money before, Money after)
		{
			RefreshContents();
		}

		private void OnTokenChange(TokenType type, int before, int after)
		{
			RefreshContents();
		}

		private void OnUpgradesChange()
		{
			RefreshContents();
		}

		private void OnUpgradeClick(UpgradeContext ctx)
		{
			_ctrl.PayAndActivateUpgrade(ctx.up);
		}

		public void RefreshContents()
		{
			Transform columns = UIUtil.GetChild(_go, "Panel/Columns").transform;

			List<ConsultantDefinition> defs = Game.serv.globals.settings.economy.consultants;
			// Columns are looked up by index and their definition is re-read from CategoryContext,
			// so column order must stay aligned with defs.
			for(int i = 0; i < defs.Count; i++)
			{
				GameObject column = columns.GetChild(i).gameObject;
				ConsultantDefinition def = column.GetComponent<CategoryContext>().def;

				bool present = _ctrl.IsConsultantOfficePlaced(def);
				UIUtil.GetTextMesh(column, "Text").text = Loc.Get(def.locname);
				// Until the office is placed, the separator names the office needed, the card
				// trigger is marked available and the buttons are hidden; once placed, the
				// separator reads active and the buttons are shown.
				UIUtil.GetTextMesh(column, "Separator").text = Loc.Get(!present ? def.locoffice : "cons.active");
				column.GetComponent<ConsultantCardTrigger>().available = !present;
				UIUtil.GetChild(column, "Buttons").SetActive(present);

				RefreshColumnButtons(present, column, def);
			}
		}

		private void RefreshColumnButtons(bool unlocked, GameObject col, ConsultantDefinition def)
		{
			ForEachButton(col, (go, i) =>
			{
				UpgradeContext ctx = go.GetComponent<UpgradeContext>();
				ConsultantUpgradeDefinition upgrade = ctx == null ? null : ctx.up;
				// Each button ends in one of four states: blank and disabled with no upgrade, a
				// check when already active, a favors icon and clickable when the office is placed
				// and the manager allows activation, otherwise greyed text with a lock.
				if (upgrade == null)
				{
					SetButton(go, false, string.Empty, string.Empty);
					return;
				}

				bool active = _ctrl.IsUpgradeActive(upgrade);
				string str = Loc.Get(upgrade.locname);
				if (active)
				{
					SetButton(go, false, str, Loc.Get("ui.icon.check"));
					return;
				}

				bool clickable = unlocked && _ctrl.CanUpgradeBeActivated(upgrade);
				if (clickable)
				{
					SetButton(go, true, str, Loc.Get("ui.icon.favors"));
					return;
				}

				SetButton(go, false, TextUtil.ColorifyTextMesh(str, TextUtil.TEXT_DISABLED_COLOR), Loc.Get("ui.icon.lock"));
			});
		}

		private void SetButton(GameObject go, bool enabled, string text, string icon)
		{
			// Disabling the Button component stops clicks while leaving the button visible.
			go.GetComponent<Button>().enabled = enabled;
			UIUtil.GetTextMesh(go, "Text").text = text;
			UIUtil.GetTextMesh(go, "Icon").text = icon;
		}

		/// <summary>
		/// Shows or hides the buttons of the column at index; the next RefreshContents sets them
		/// again from office placement.
		/// </summary>
		internal void RevealCard(int index, bool show)
		{
			Transform column = UIUtil.GetChild(_go, "Panel/Columns").transform;
			GameObject go = column.GetChild(index).gameObject;
			UIUtil.GetChild(go, "Buttons").SetActive(show);
		}
	}
}
