/*
 * Player options: music and effects volume, language and clock format. Each control starts from the
 * current setting and applies a change at once; the preferences file is written when the popup
 * closes. Hovering an option shows its explanation through the options text mouse-over.
 */
using System;
using System.Linq;
using Game.Services;
using Game.Services.Filesystem;
using Game.UI.MouseOvers;
using Game.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI.Popups
{
	/// <summary>
	/// Each control in InitializeGameObject is set to the current value before its listener is
	/// added, so filling it in does not call a handler. Handlers change the preferences in memory
	/// and apply them at once; ReleaseGameObject then writes them to disk and unregisters the
	/// mouse-over added on opening.
	/// </summary>
	public class OptionsPopup : BasePopup
	{
		/// <summary>
		/// The time dropdown lists formats in this enum order, so a dropdown index is an index into
		/// this array.
		/// </summary>
		private static readonly GamePreferences.TimeFormat[] TIMEFORMATS =
			(GamePreferences.TimeFormat[]) Enum.GetValues(typeof(GamePreferences.TimeFormat));

		private GamePreferences prefs { get { return Game.serv.saveload.player.prefs.game; } }

		protected override GameObject CreateAndAttachGameObject() {
			return UIUtil.MakeUIPrefab(UIPrefab.Options, UIUtil.FindCanvas());
		}

		protected override void InitializeGameObject() {
			// Added on each opening and removed in ReleaseGameObject, so it exists only while the
			// popup does.
			Game.serv.mouseovers.Register(MouseOverType.OptionsMenu, new TextMouseover());

			UIUtil.GetButton(_go, "Panel/Close Button").onClick.SetListener(Close);

			Slider music = UIUtil.GetUIComp<Slider>(_go, "Panel/Music Slider");
			music.value = Game.serv.audio.GetMusicVolume();
			music.onValueChanged.AddListener(OnMusic);

			Slider sfx = UIUtil.GetUIComp<Slider>(_go, "Panel/SFX Slider");
			sfx.value = Game.serv.audio.GetSFXVolume();
			sfx.onValueChanged.AddListener(OnSFX);

			Dropdown lang = UIUtil.GetUIComp<Dropdown>(_go, "Panel/Language Dropdown");
			lang.options.Clear();
			// Entries follow allLanguages order, which lets OnLanguage turn the chosen index back
			// into a language id.
			lang.AddOptions(LocalizationService.allLanguages.Select(Loc.LanguageName).ToList());
			lang.value = Game.serv.loc.currentLangIndex;
			lang.onValueChanged.AddListener(OnLanguage);

			Dropdown time = UIUtil.GetUIComp<Dropdown>(_go, "Panel/Time Dropdown");
			time.options.Clear();
			time.AddOptions(TIMEFORMATS.Select(f => Loc.Get("ui.options.time." + f.ToString().ToLowerInvariant())).ToList());
			// Selects the entry whose position in TIMEFORMATS matches the saved format.
			time.value = Array.IndexOf(TIMEFORMATS, prefs.timeformat);
			time.onValueChanged.AddListener(OnTimeFormat);
		}

		protected override void ReleaseGameObject() {
			Game.serv.saveload.player.SavePrefs();
			Game.serv.mouseovers.Unregister(MouseOverType.OptionsMenu);
		}

		private void OnMusic(float value) {
			prefs.music = value;
			Game.serv.audio.SetMusicVolume(value);
		}

		private void OnSFX(float value) {
			prefs.sfx = value;
			Game.serv.audio.SetSFXVolume(value);
		}

		private void OnLanguage(int index) {
			string lang = LocalizationService.allLanguages[index];
			prefs.langid = lang;
			Game.serv.loc.SwitchAndLoadLanguage(lang);
		}

		private void OnTimeFormat(int index) {
			prefs.timeformat = TIMEFORMATS[index];
		}
	}
}
