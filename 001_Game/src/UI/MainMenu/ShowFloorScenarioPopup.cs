/*
 * Shows a popup for one trade-show scenario with three ways in: starting the scenario fresh or
 * loading one of two prepared demo files. The Config supplies the title, description and scenario
 * id. The id picks a list from the fixed demo table, and each choice row under Panel/Choices is
 * bound by position to one entry of that list.
 */
using System.Collections.Generic;
using Game.UI.Popups;
using Game.Util;
using UnityEngine;

namespace Game.UI.MainMenu {
public class ShowFloorScenarioPopup : BasePopup {
	public Config config;

	private readonly Dictionary<string, List<string>> _demoLevels;

	public ShowFloorScenarioPopup(Config config)
	{
		// Each list has exactly three entries, matching the three choice rows. A null entry means
		// starting from scratch instead of loading a file.
		_demoLevels = new Dictionary<string, List<string>> {
			{ "scenario-1", new List<string> { null, "Scenarios/Demo/Scenario1_1", "Scenarios/Demo/Scenario1_2" } },
			{ "scenario-5", new List<string> { null, "Scenarios/Demo/Scenario2_1", "Scenarios/Demo/Scenario2_2" } },
		};

		this.config = config;
	}

	protected override GameObject CreateAndAttachGameObject()
	{
		return UIUtil.MakeUIPrefab(UIPrefab.ShowFloorScenarioPopup, UIUtil.FindCanvas(), 0, 0);
	}

	protected override void InitializeGameObject()
	{
		// An unknown scenario id, or a list of the wrong length, logs an error and leaves the
		// popup unfilled, with no close listener bound.
		var levels = _demoLevels.FindOrNull(config.scenario);
		if (levels == null || levels.Count != 3) {
			Logger.Error("Invalid demo levels definition for " + config.name);
			return;
		}

		UIUtil.GetTextMesh(_go, "Panel/Title").text = config.name;
		UIUtil.GetTextMesh(_go, "Panel/Description").text = config.desc;
		UIUtil.GetButton(_go, "Panel/Close Button").onClick.SetListener(Close);

		var choiceContainer = UIUtil.GetChild(_go, "Panel/Choices").transform;
		// Row i gets levels[i], so the prefab needs at least three children under Panel/Choices.
		for (int i = 0; i < levels.Count; i++) {
			InitButton(choiceContainer.GetChild(i).gameObject, levels[i]);
		}
	}

	private void InitButton(GameObject row, string filepath)
	{
		UIUtil.GetButton(row, "Button").onClick.AddListener(() => {
			Start(filepath);
		});
	}

	protected override void ReleaseGameObject()
	{
	}

	/// <summary>
	/// Closes the popup first, then either starts the scenario by its id or loads the demo file.
	/// </summary>
	private void Start(string filepath)
	{
		Close();
		if (filepath == null) {
			Game.serv.scenarios.StartScenarioFromScratch(config.scenario);
		} else {
			Game.serv.scenarios.LoadDemoScenario(filepath);
		}
	}

	public struct Config {
		public string name;
		public string desc;
		public string scenario;
	}
}
}
