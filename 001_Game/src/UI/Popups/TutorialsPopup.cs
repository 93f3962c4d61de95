/*
 * Shows one button per tutorial, named after the tutorial's id under Panel/Tutorials, with its
 * name and description. Clicking one closes the popup and starts that tutorial.
 */
using Game.Services;
using Game.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI.Popups
{
	public class TutorialsPopup : BasePopup
	{
		protected override GameObject CreateAndAttachGameObject() {
			return UIUtil.MakeUIPrefab(UIPrefab.TutorialsPopup, UIUtil.FindCanvas());
		}

		protected override void InitializeGameObject() {
			UIUtil.GetButton(_go, "Panel/Close Button").onClick.SetListener(Close);

			foreach (TutorialDefinition def in Game.serv.tutorial.settings.tutorials) {
				GameObject row = UIUtil.GetChild(_go, "Panel/Tutorials/" + def.id);
				UIUtil.GetTextMesh(row, "Text").text = Loc.Get(def.locname);
				UIUtil.GetTextMesh(row, "Description").text = Loc.Get(def.locdesc);
				string id = def.id;
				row.GetComponent<Button>().onClick.SetListener(() => StartTutorial(id));
			}
		}

		protected override void ReleaseGameObject() {
			// pass
		}

		private void StartTutorial(string id) {
			Close();
			Game.serv.tutorial.StartTutorial(id);
		}
	}
}
