/*
 * Lists the save files, newest first, one slot each with its name, date and screenshot. In Load
 * mode the selected save is loaded into a new session; in Save mode the current session is saved
 * under the name typed in the new-save entry, or over the selected save after a confirmation.
 * Delete asks first, then removes the selected save and rebuilds the list.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Game.Screens;
using Game.Services;
using Game.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI.Popups
{
	public class SaveLoadPopup : BasePopup
	{
		private readonly LoadSaveOperation _op;
		private string _selectedId;
		private SaveSlot _selectedSlot;
		private InputField _nameField;

		public SaveLoadPopup(LoadSaveOperation op) {
			_op = op;
		}

		protected override GameObject CreateAndAttachGameObject() {
			return UIUtil.MakeUIPrefab(UIPrefab.LoadSave, UIUtil.FindCanvas());
		}

		protected override void InitializeGameObject() {
			bool saving = _op == LoadSaveOperation.Save;
			UIUtil.GetTextMesh(_go, "Panel/Title").text = Loc.Get(saving ? "saveload.title.save" : "saveload.title.load");
			UIUtil.GetTextMesh(_go, "Panel/Ok Button/Text").text = Loc.Get(saving ? "button.save" : "button.load");

			UIUtil.GetButton(_go, "Panel/Close Button").onClick.SetListener(Close);
			UIUtil.GetButton(_go, "Panel/Ok Button").onClick.SetListener(OnOk);
			UIUtil.GetButton(_go, "Panel/Delete Button").onClick.SetListener(OnDelete);

			CreateEntries();
		}

		protected override void ReleaseGameObject() {
			_selectedSlot = null;
			_nameField = null;
		}

		private void CreateEntries() {
			GameObject container = UIUtil.GetChild(_go, "Panel/Body/Container");
			container.DestroyAllChildren();
			Select(null, null);

			if (_op == LoadSaveOperation.Save) {
				GameObject entry = UIUtil.MakeUIPrefab(UIPrefab.NewSaveSlot, container);
				_nameField = UIUtil.GetChild(entry, "Name Text").GetComponent<InputField>();
				_nameField.text = string.Empty;
				_nameField.onEndEdit.AddListener(text => Select(null, text));
			}

			// GetSaveFiles gives null when the folder can't be read.
			List<FileInfo> files = Game.serv.saveload.GetSaveFiles() ?? new List<FileInfo>();
			foreach (FileInfo file in files.OrderByDescending(f => f.LastWriteTime)) {
				CreateEntry(file, container);
			}
		}

		private void CreateEntry(FileInfo file, GameObject container) {
			GameObject obj = UIUtil.MakeUIPrefab(UIPrefab.SaveSlot, container);
			string id = Path.GetFileNameWithoutExtension(file.Name);

			SaveSlot slot = obj.GetComponent<SaveSlot>();
			slot.saveId = id;
			slot.baseImage = obj.GetComponent<Image>();
			slot.selectable = obj.GetComponent<Selectable>();
			slot.OnSelectCallback = saveId => Select(slot, saveId);

			UIUtil.GetTextMesh(obj, "Name").text = id;
			UIUtil.GetTextMesh(obj, "Date").text = file.LastWriteTime.ToString();

			Texture2D shot = Game.serv.saveload.LoadScreenshot(id);
			if (shot != null) {
				UIUtil.GetUIComp<Image>(obj, "Screenshot").sprite =
					Sprite.Create(shot, new Rect(0, 0, shot.width, shot.height), new Vector2(0.5f, 0.5f));
			}
		}

		/// <summary>
		/// A null slot is a name typed for a new save. Ok needs a name; Delete needs an existing save.
		/// </summary>
		private void Select(SaveSlot slot, string id) {
			if (_selectedSlot != null) {
				_selectedSlot.baseImage.color = _selectedSlot.selectable.colors.normalColor;
			}

			_selectedSlot = slot;
			_selectedId = string.IsNullOrEmpty(id) ? null : id;
			if (slot != null && _nameField != null) {
				_nameField.text = id;
			}

			UIUtil.GetButton(_go, "Panel/Ok Button").interactable = _selectedId != null;
			UIUtil.GetButton(_go, "Panel/Delete Button").interactable = slot != null;
		}

		private void OnOk() {
			string id = _selectedId;
			if (id == null) {
				return;
			}

			if (_op == LoadSaveOperation.Load) {
				Close();
				Game.serv.screens.Push(new GSLoadGame(id));
			} else if (Game.serv.saveload.GameExists(id)) {
				OkCancelPopup.Show(Loc.Get("saveload.overwrite", "name", id), () => DoSave(id));
			} else {
				DoSave(id);
			}
		}

		/// <summary>
		/// Saves as the autosave does, with the same screenshot size.
		/// </summary>
		private void DoSave(string id) {
			Close();
			var data = Game.ctx.CreateSaveFile(id);
			if (!Game.serv.saveload.SaveGame(data, Game.serv.camera.TakeScreenshotForSavefile(400, 400))) {
				OkPopup.Show(Loc.Get("saveload.failed", "name", id));
			}
		}

		private void OnDelete() {
			if (_selectedSlot == null) {
				return;
			}

			string id = _selectedId;
			OkCancelPopup.Show(Loc.Get("saveload.delete", "name", id), () => {
				Game.serv.saveload.DeleteGame(id);
				if (showing) {
					CreateEntries();
				}
			});
		}
	}
}
