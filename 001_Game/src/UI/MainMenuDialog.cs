/*
 * Builds the main menu from its prefab. Each button opens a popup, switches to the show-floor menu
 * or stops the game, and the background and version line are filled in. When the build is expired,
 * every button except Quit is hidden. InitializeGameObject subscribes to language changes and
 * ReleaseGameObject unsubscribes, so the two must stay paired. The version line is rebuilt on a
 * language change and whenever Notification is set.
 */
using Game.Services;
using Game.Services.Platform;
using Game.UI.MainMenu;
using Game.UI.Popups;
using Game.Util;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Game.UI {
public class MainMenuDialog : BaseDialog {
	/// <summary>
	/// Starts empty, so the version line has no extra line until a notification is set.
	/// </summary>
	private string _notification = string.Empty;

	public MainMenuDialog() :
		base(true)
	{ }

	/// <summary>
	/// Assigning a value rebuilds the version line right away, with the notification on its own
	/// line.
	/// </summary>
	public string Notification {
		get { return _notification; }
		set {
			_notification = value;
			RefreshVersionString();
		}
	}

	protected override GameObject CreateGameObject()
	{
		return UIUtil.MakeUIPrefab(UIPrefab.MenuMain, UIUtil.FindCanvas(), 0, 0);
	}

	/// <summary>
	/// Clears earlier listeners so re-initializing never stacks handlers, and passes each click to
	/// TimerUtil.RunNextFrame instead of running the action inside the click callback. When enabled
	/// is false the button is hidden entirely; when interactable is false it stays visible but its
	/// label is grey.
	/// </summary>
	private void InitializeButton(string name, Action listener, bool enabled = true, bool interactable = true)
	{
		Button button = UIUtil.GetButton(_go, name);
		button.onClick.RemoveAllListeners();
		button.onClick.AddListener(delegate { TimerUtil.RunNextFrame(listener); });
		button.gameObject.SetActive(enabled);
		button.interactable = interactable;
		
		var text = UIUtil.GetTextMesh(button.gameObject, "Text");
		text.color = (!interactable) ? Color.gray : Color.white;
	}

	protected override void InitializeGameObject()
	{
		// The expired flag is read once here; when it is true, every button except Quit is hidden.
		bool expired = Game.settings.isExpired;
		Game.serv.loc.OnLanguageChanged.Add(OnLanguageChanged);

		InitializeButton("Menu Panel/Buttons/Start", delegate {
			Game.serv.dialogs.AddPopup(new NewGamePopup());
		}, !expired);

		// Load stays visible but is greyed out when there are no save files.
		InitializeButton("Menu Panel/Buttons/Load", delegate {
			Game.serv.dialogs.AddPopup(new SaveLoadPopup(LoadSaveOperation.Load));
		}, !expired, (Game.serv.saveload.GetSaveFiles().Count > 0));

		InitializeButton("Menu Panel/Buttons/Scenarios", delegate {
			Game.serv.dialogs.AddPopup(new ScenarioPopup());
		}, !expired);

		InitializeButton("Menu Panel/Buttons/ShowFloor", delegate {
			SwitchToShowFloorMainMenu();
		}, (!expired && Game.settings.isShowFloorMainMenuEnabled));

		InitializeButton("Other Panel/Buttons/Tutorial", delegate {
			Game.serv.dialogs.AddPopup(new TutorialsPopup());
		}, !expired);

		InitializeButton("Other Panel/Buttons/Mods", delegate {
			Game.serv.dialogs.AddPopup(new ModsPopup());
		}, (!expired && Game.serv.mods.IsModdingEnabled));

		InitializeButton("Other Panel/Buttons/Options", delegate {
			Game.serv.dialogs.AddPopup(new OptionsPopup());
		}, !expired);

		// Quit is registered with no flags, so it stays shown and usable even in an expired build.
		InitializeButton("Other Panel/Buttons/Quit", Game.instance.Stop);

		// pulse to draw attention (only show once per session)
		if (Game.serv.saveload.isFirstSession) {
			// The Tutorial button gets a pulse only in the first session, and MainMenuPulseButton
			// itself lets only one pulse run per session.
			var tutorial = UIUtil.GetChild(_go, "Other Panel/Buttons/Tutorial");
			var pulse = tutorial.AddComponent<MainMenuPulseButton>();
			pulse.Show();
		}

		// hook up the version panel buttons
		UIUtil.GetButton(_go, "Version Panel/MideTra Button").onClick.SetListener(() => {
			Application.OpenURL("http://www.developer.example");
		});
		UIUtil.GetButton(_go, "Version Panel/Obvono Button").onClick.SetListener(() => {
			Application.OpenURL("http://www.publisher.example");
		});

		// Initialize builds the background list only once per run, so later menus keep the chosen
		// background index.
		MenuBackgroundUtil.Initialize();
		MenuBackgroundUtil.ShowBackgroundImage(UIUtil.GetChild(_go, "BG Panel"), true);
		{
			var button = UIUtil.GetButton(_go, "Version Panel/BG Button");
			// The switch button appears only when more than one background exists; its label shows
			// dots marking the current background.
			button.gameObject.SetActive(MenuBackgroundUtil.HasMultipleBackgrounds);
			button.onClick.SetListener(SwitchToNextBG);
			UIUtil.GetButtonTextMesh(button).text = MenuBackgroundUtil.MakeImageRotatorTextLabel();
		}

		RefreshVersionString();

		Game.serv.achievements.OnMainMenuShowing();
	}

	protected override void ReleaseGameObject()
	{
		Game.serv.loc.OnLanguageChanged.Remove(OnLanguageChanged);
	}

	private void SwitchToShowFloorMainMenu()
	{
		// Acts only when the screen on top of the stack is the main-menu screen and has a
		// show-floor menu; otherwise the click does nothing.
		var gs = Game.serv.screens.Peek() as Screens.GSMainMenu;
		if (gs != null && gs.showmenu != null) {
			gs.showmenu.Show();
		}
	}

	private void SwitchToNextBG()
	{
		// Advances the shared index, then relabels the button so its dots match the new
		// background.
		MenuBackgroundUtil.SwitchToNextBackgroundImage(UIUtil.GetChild(_go, "BG Panel"));
		var button = UIUtil.GetButton(_go, "Version Panel/BG Button");
		UIUtil.GetButtonTextMesh(button).text = MenuBackgroundUtil.MakeImageRotatorTextLabel();
	}

	/// <summary>
	/// Joins three parts: a test-build warning with an optional expiry note for non-release builds,
	/// the localized version and build line, and the notification on a new line when it is
	/// non-empty.
	/// </summary>
	private void RefreshVersionString()
	{
		// pre-line
		string pre = string.Empty;
		if (!Game.settings.isRelease) {
			pre = "<b>TEST BUILD. Do not distribute.</b> ";
			if (Game.settings.expiration != null) {
				string dateStr = Game.settings.expiration.Value.ToShortDateString();
				// An expired build shows its expiry in red; otherwise the upcoming expiry is shown
				// in plain bold.
				if (Game.settings.isExpired) {
					pre += "<b><color=#ff0000>This build expired on: " + dateStr + "</color></b> ";
				}
				else {
					pre += "<b>Build expires on: " + dateStr + "</b> ";
				}
			}
		}

		// epilogue of primary version line
		string epilogue = Loc.Get("startmenu.epilogue", "ver", Game.settings.GetVersionString(), "build", Game.settings.build);

		// post-line - e.g. new version is available
		string post = (!string.IsNullOrEmpty(_notification)) ? ("\n" + _notification) : string.Empty;

		// final
		UIUtil.GetTextMesh(_go, "Version Panel/Version").text = pre + epilogue + post;
	}

	/// <summary>
	/// Registered in InitializeGameObject so the version text follows the current language.
	/// </summary>
	internal void OnLanguageChanged()
	{
		RefreshVersionString();
	}
}
}
