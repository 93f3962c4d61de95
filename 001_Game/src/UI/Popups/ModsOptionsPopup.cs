/*
 * Small options popup with two toggles. Each toggle starts from the current modding-log or console
 * flag, and every change is written straight back to that service.
 */
using Game.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI.Popups
{
	public class ModsOptionsPopup : BasePopup
	{

		protected override GameObject CreateAndAttachGameObject() {
			return UIUtil.MakeUIPrefab(UIPrefab.ModsOptions, UIUtil.FindCanvas());
		}

		protected override void InitializeGameObject() {
			GameObject Options = UIUtil.GetChild(_go, "Panel/Container/Options");

			Toggle logging = UIUtil.GetChild(Options, "Logging Toggle").GetComponent<Toggle>();
			logging.isOn = Game.serv.log.ModdingLogEnabled;
			logging.onValueChanged.AddListener(OnLogging);

			Toggle console = UIUtil.GetChild(Options, "Console Toggle").GetComponent<Toggle>();
			console.isOn = Game.serv.prolog.IsConsoleEnabled;
			console.onValueChanged.AddListener(OnConsole);

			// Removes whichever popup is on top, so this closes the options popup only while it is
			// the topmost one.
			UIUtil.GetButton(_go, "Panel/Close Button").onClick.AddListener(Game.serv.dialogs.RemoveTopPopup);
		}

		protected override void ReleaseGameObject() {
			// pass
		}

		void OnLogging(bool value) {
			Game.serv.log.ModdingLogEnabled = value;
		}

		void OnConsole(bool value) {
			Game.serv.prolog.IsConsoleEnabled = value;
		}
	}
}
