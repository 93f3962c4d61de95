/*
 * Mod manager popup. Setup builds one entry per installed mod definition, each with an enable
 * toggle, or a single explanatory entry when there are none. Clicking or toggling an entry goes
 * through SelectSlot, which fills in the name, description and location status and shows Delete
 * and Share as the definition allows. Delete asks for confirmation and then rebuilds the popup.
 * Share creates a workshop item when needed, uploads, reports progress on the share status line
 * and saves the definition on success.
 */
using System.Collections.Generic;
using Game.Services;
using Game.Services.Filesystem;
using Game.Services.Platform;
using Game.Util;
using JetBrains.Annotations;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI.Popups
{
	public class ModsPopup : BasePopup
	{
		/// <summary>
		/// Entry whose details fill the side panel. It is null until the player picks an entry, and
		/// Delete and Share act on it.
		/// </summary>
		private ModsPopupSlot _selectedSlot;

		/// <summary>
		/// TextMesh Pro sprite tags shown in the status line for each mod location kind.
		/// </summary>
		readonly string LOCALONLY = "<sprite=127>";
		readonly string LOCALSHARED = "<sprite=127> <sprite=129> <sprite=126>";
		readonly string WORKSHOP = "<sprite=127> <sprite=128> <sprite=126>";

		protected override GameObject CreateAndAttachGameObject() {
			return UIUtil.MakeUIPrefab(UIPrefab.ModsPopup, UIUtil.FindCanvas());
		}

		protected override void InitializeGameObject() {
			UIUtil.GetButton(_go, "Panel/Close Button").onClick.SetListener(Close);
			UIUtil.GetButton(_go, "Panel/Options Button").onClick.SetListener(Options);

			RectTransform container = UIUtil.GetUIComp<RectTransform>(_go, "Panel/Body/Container");

			UIUtil.GetButton(_go, "Panel/Share Button").onClick.SetListener(Share);
			// Share and Delete start hidden and appear only once SelectSlot finds a definition
			// that allows them.
			UIUtil.GetChild(_go, "Panel/Share Button").SetActive(false);
			UIUtil.GetButton(_go, "Panel/Delete Button").onClick.SetListener(Delete);
			UIUtil.GetChild(_go, "Panel/Delete Button").SetActive(false);
			UIUtil.GetButton(_go, "Panel/Get Mods Button").onClick.SetListener(GetMoreMods);

			UIUtil.GetTextMesh(_go, "Panel/Name").text = string.Empty;
			UIUtil.GetTextMesh(_go, "Panel/Description").text = string.Empty;
			UIUtil.GetTextMesh(_go, "Panel/Status").text = string.Empty;

			List<ModDefinition> modDefs = Game.serv.mods.GetAllModDefinitions();

			// With no installed mods, a single explanatory entry replaces the list.
			if (modDefs.Count > 0) {
				foreach (ModDefinition def in modDefs) {
					CreateEntry(def, container.gameObject);
				}
			}
			else {
				CreateDummyEntry(container.gameObject);
			}

			// Sizing waits a frame so the layout group's preferred height includes the entries
			// just created. The container is then set to that height so the scroll view covers all
			// of them.
			TimerUtil.RunNextFrame(() => {
				VerticalLayoutGroup layout = container.GetComponent<VerticalLayoutGroup>();
				container.sizeDelta = new Vector2(container.sizeDelta.x, layout.preferredHeight);

				UIUtil.SetScrollRectElasticity(_go, "Panel/Body");

				var body = UIUtil.GetChild(_go, "Panel/Body");
				UIUtil.ForceRebuildLayoutImmediate(body);
			});
		}

		protected override void ReleaseGameObject() {
			// pass
		}

		private void CreateDummyEntry(GameObject container) {
			GameObject obj = UIUtil.MakeUIPrefab(UIPrefab.ModsPopupExplain, container.gameObject);
			var label = UIUtil.GetTextMesh(obj, "Label");
			label.text = Loc.Get("modsdialog.notinstalled");
		}

		private void CreateEntry(ModDefinition mod, GameObject container) {
			GameObject obj = UIUtil.MakeUIPrefab(UIPrefab.ModsPopupEntry, container.gameObject);

			ModsPopupSlot slot = obj.GetComponent<ModsPopupSlot>();
			slot.modid = mod.modid;
			slot.baseImage = obj.GetComponent<Image>();
			slot.selectable = obj.GetComponent<Selectable>();
			// Each slot stores only the mod id and reports clicks back through this callback.
			slot.OnSelectCallback = SelectSlot;

			Toggle toggle = UIUtil.GetChild(obj, "Toggle").GetComponent<Toggle>();
			toggle.isOn = Game.serv.mods.IsModEnabled(mod.modid);
			// The lambda captures this entry's slot, so each toggle enables or disables its own
			// mod.
			toggle.onValueChanged.AddListener(newvalue => OnToggle(slot, newvalue));

			TextMeshProUGUI label = UIUtil.GetTextMesh(obj, "Label");
			label.text = mod.name;
		}

		private void SelectSlot(ModsPopupSlot slot) {
			// The previous selection is cleared first: both buttons are hidden and its normal
			// color is restored. If the new lookup finds no definition, the buttons stay hidden.
			if (_selectedSlot != null) {
				UIUtil.GetChild(_go, "Panel/Share Button").SetActive(false);
				UIUtil.GetChild(_go, "Panel/Delete Button").SetActive(false);
				_selectedSlot.baseImage.color = _selectedSlot.selectable.colors.normalColor;
			}

			_selectedSlot = slot;
			ModDefinition def = null;
			if (_selectedSlot != null) {
				def = Game.serv.mods.GetModDefinition(_selectedSlot.modid);
			}

			if (def != null) {
				// Flags are tested in the order local-only, local-shared, workshop. The first
				// match picks both the icons and the text, and a mod with none of them gets empty
				// strings.
				string icons =
					def.IsLocalOnly ? LOCALONLY :
					def.IsLocalShared ? LOCALSHARED :
					def.IsWorkshop ? WORKSHOP : string.Empty;

				string text =
					def.IsLocalOnly ? Services.Loc.Get("modsdialog.location.localonly") :
					def.IsLocalShared ? Services.Loc.Get("modsdialog.location.localshared") :
					def.IsWorkshop ? Services.Loc.Get("modsdialog.location.workshop") : string.Empty;

				UIUtil.GetTextMesh(_go, "Panel/Name").text = def.name;
				UIUtil.GetTextMesh(_go, "Panel/Description").text = def.description;
				UIUtil.GetTextMesh(_go, "Panel/Status").text = Loc.Get("modsdialog.location.template", "icons", icons, "text", text);
				// Local-only mods get the share label; every other location gets the update label.
				UIUtil.GetTextMesh(_go, "Panel/Share Button/Text").text = Loc.Get(def.IsLocalOnly ? "modsdialog.workshop.share" : "modsdialog.workshop.update");

				UIUtil.GetChild(_go, "Panel/Delete Button").SetActive(def.CanBeDeleted);
				UIUtil.GetChild(_go, "Panel/Share Button").SetActive(def.CanBeShared);
				// Share is made clickable again in case an earlier upload left it disabled, and
				// any old share status is cleared.
				UIUtil.GetButton(_go, "Panel/Share Button").interactable = true;
				UIUtil.GetTextMesh(_go, "Panel/Share Status").text = string.Empty;
			}
		}

		private void OnToggle(ModsPopupSlot slot, bool newvalue) {
			Game.serv.mods.SetModEnabled(slot.modid, newvalue);

			// Reselecting refreshes the panel for the toggled entry and also makes it the selected
			// one.
			SelectSlot(slot);
		}

		private void Options() {
			Game.serv.dialogs.AddPopup<ModsOptionsPopup>();
		}

		private void Delete() {
			ModDefinition def = GetSelectedModDefOrNull();
			if (def == null || !def.CanBeDeleted) {
				Logger.Error("Should not be able to delete mod " + def);
				return;
			}

			OkCancelPopup.Show(
				Loc.Get("modsdialog.workshop.delete"),
				() => { DoDelete(def); },
				null);
		}

		/// <summary>
		/// The mod is disabled before its files are deleted, then dropped from the mods list. The
		/// popup is rebuilt by removing this instance now and pushing a fresh one on the next
		/// frame, so the list is read again.
		/// </summary>
		private void DoDelete(ModDefinition def) {
			bool wasEnabled = Game.serv.mods.IsModEnabled(def.modid);
			Game.serv.mods.SetModEnabled(def.modid, false);
			var worker = Game.serv.mods.localLoader.handler as LocalFilesystemModsProvider;
			if (!worker.DeleteModPermanently(def)) {
				Game.serv.mods.SetModEnabled(def.modid, wasEnabled);
				UIUtil.GetTextMesh(_go, "Panel/Status").text = "ERROR!";
				return;
			}

			Game.serv.mods.RemoveFromModsList(def.modid);

			// Force-refresh
			Game.serv.dialogs.RemovePopup(this);
			TimerUtil.RunNextFrame(() => Game.serv.dialogs.AddPopup(new ModsPopup()));
		}

		private void GetMoreMods() {
			// Opens the Steam overlay on the game's workshop page, using the link built by the
			// platform helper.
			Steamworks.SteamFriends.ActivateGameOverlayToWebPage(PlatformSteamUtils.MakeOverlayLinkForGameWorkshopPage());
		}

		[CanBeNull]
		private ModDefinition GetSelectedModDefOrNull() {
			// Looks the definition up again by id, so it returns null once the mod is no longer in
			// the list.
			return _selectedSlot == null ? null : Game.serv.mods.GetModDefinition(_selectedSlot.modid);
		}

		private void Share() {
			ModDefinition def = GetSelectedModDefOrNull();
			if (def == null || !def.CanBeShared) {
				Logger.Error("Should not be able to share at this moment...");
				return;
			}

			SteamModsProvider workshop = Game.serv.mods.workshopLoader.handler as SteamModsProvider;
			if (workshop == null) {
				Logger.Error("Failed to load workshop...");
				return;
			}

			// A local-only mod has no workshop item yet, so one is created first and its published
			// file id is stored on the definition as a string before uploading. Other mods upload
			// straight away.
			if (def.IsLocalOnly) {
				UpdateShareProgress(null, Loc.Get("modsdialog.workshop.creating"));

				workshop.CreateNewItem((result, failed, message) => {
					if (failed) {
						// Passing true marks the attempt as finished, so Share becomes clickable
						// again next to the error message.
						UpdateShareProgress(true, message);
					}
					else {
						def.workshopid = result.m_nPublishedFileId.m_PublishedFileId.ToString();
						DoUpload(workshop, def);
					}
				});
			}
			else {
				DoUpload(workshop, def);
			}
		}

		private void DoUpload(SteamModsProvider workshop, ModDefinition def) {
			UpdateShareProgress(null, Loc.Get("modsdialog.workshop.uploading"));

			workshop.UploadItem(def, (failure, message) => {
				UpdateShareProgress(failure, message);
				if (!failure) {
					OnUploadSuccess(def);
				}
			});
		}

		/// <summary>
		/// A null failure means work is in progress and disables Share. True or false means
		/// finished and re-enables it. The early return covers workshop callbacks that arrive after
		/// this popup has been popped.
		/// </summary>
		private void UpdateShareProgress(bool? failure, string message) {
			if (!showing) {
				return;
			}

			UIUtil.GetButton(_go, "Panel/Share Button").interactable = failure.HasValue;
			UIUtil.GetTextMesh(_go, "Panel/Share Status").text = message;
		}

		private void OnUploadSuccess(ModDefinition def) {
			// Writes the definition through the local provider so values set while sharing, such
			// as the workshop id, are kept. Reselecting then refreshes the labels and buttons.
			if (def != null) {
				// auto save
				LocalFilesystemModsProvider local = Game.serv.mods.localLoader.handler as LocalFilesystemModsProvider;
				local.SaveModDefinition(def);
			}
			else {
				Logger.Error("Mod definition disappeared after saving...?");
			}

			if (_selectedSlot != null) {
				SelectSlot(_selectedSlot);
			}
		}
	}
}
