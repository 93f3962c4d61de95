/*
 * Lists the scenarios in display order, one slot each. Selecting a slot shows the scenario's name,
 * description, the medals already won and the requirements that unlock it; Start is clickable only
 * once they are all met. A scenario with a prepared file starts from that file, any other from
 * scratch. The first scenario is selected when the popup opens.
 */
using System.Text;
using Game.Services;
using Game.UI.Session;
using Game.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI.Popups
{
	public class ScenarioPopup : BasePopup
	{
		private ScenarioSlot _selectedSlot;
		private readonly StringBuilder _sb = new StringBuilder();

		protected override GameObject CreateAndAttachGameObject() {
			return UIUtil.MakeUIPrefab(UIPrefab.ScenarioPopup, UIUtil.FindCanvas());
		}

		protected override void InitializeGameObject() {
			UIUtil.GetButton(_go, "Panel/Close Button").onClick.SetListener(Close);
			UIUtil.GetButton(_go, "Panel/Start Button").onClick.SetListener(OnStart);

			GameObject container = UIUtil.GetChild(_go, "Panel/Body/Container");
			ScenarioSlot first = null;
			foreach (ScenarioDefinition def in Game.serv.scenarios.MakeSortedScenarioList()) {
				ScenarioSlot slot = CreateEntry(def, container);
				first = first ?? slot;
			}
			SelectSlot(first);
		}

		protected override void ReleaseGameObject() {
			_selectedSlot = null;
		}

		private ScenarioSlot CreateEntry(ScenarioDefinition def, GameObject container) {
			GameObject obj = UIUtil.MakeUIPrefab(UIPrefab.ScenarioEntry, container);

			ScenarioSlot slot = obj.GetComponent<ScenarioSlot>();
			slot.def = def;
			slot.baseImage = obj.GetComponent<Image>();
			slot.selectable = obj.GetComponent<Selectable>();
			slot.OnSelectCallback = SelectSlot;

			UIUtil.GetTextMesh(obj, "Label").text = Loc.Get(def.locname);
			return slot;
		}

		private void SelectSlot(ScenarioSlot slot) {
			if (_selectedSlot != null) {
				_selectedSlot.baseImage.color = _selectedSlot.selectable.colors.normalColor;
			}
			_selectedSlot = slot;

			ScenarioDefinition def = slot != null ? slot.def : null;
			bool unlocked = def != null && (def.reqs == null || def.reqs.AllSatisfied());
			UIUtil.GetButton(_go, "Panel/Start Button").interactable = unlocked;
			UIUtil.GetTextMesh(_go, "Panel/Name").text = def != null ? Loc.Get(def.locname) : string.Empty;

			_sb.Length = 0;
			if (def != null) {
				_sb.AppendLine(Loc.Get(def.locdesc));
				if (def.medals != null) {
					_sb.AppendLine();
					foreach (MedalDefinition medal in def.medals) {
						bool won = Game.serv.scenarios.GetGlobalMedalAchieved(medal);
						_sb.AppendLine(Loc.Get("ui.iconline", "icon", FeedbackUtil.MakeIconString(won), "text", Loc.Get(medal.locname)));
					}
				}
				FeedbackUtil.AppendRequirementsFeedback(_sb, def.reqs);
			}
			UIUtil.GetTextMesh(_go, "Panel/Description").text = _sb.ToString();
		}

		private void OnStart() {
			if (_selectedSlot == null) {
				return;
			}

			ScenarioDefinition def = _selectedSlot.def;
			Close();
			if (def.filename != null) {
				Game.serv.scenarios.StartScenarioFromFile(def.id);
			} else {
				Game.serv.scenarios.StartScenarioFromScratch(def.id);
			}
		}
	}
}
