/*
 * The player's preferences: options set in the options popup (volumes, clock format, and language,
 * which relabels the menu at once) are written to the data folder when it closes and read back at
 * the next start, which also counts the start. The chosen language sets how numbers are grouped
 * (whole units, the default language's way until one is chosen) and the clock format how times of
 * day read.
 */
using System.IO;
using Game.Services;
using Game.Services.Filesystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using G = Game.Game;

namespace Game.Tests
{
    public class PreferencesTests
    {
        const string POPUP = "Canvas/Options Popup(Clone)/Panel/";

        /// <summary>
        /// Looks the control up by its full path under the popup's panel; GameObject.Find returns
        /// null when nothing matches, so a wrong name fails here.
        /// </summary>
        static T Control<T>(string name) where T : Component {
            return GameObject.Find(POPUP + name).GetComponent<T>();
        }

        [Fact]
        public void OptionsSetInThePopupAreReadBackAtTheNextStart() {
            TestGame.Start();
            var game = G.serv.saveload.player.prefs.game;
            // Read before the popup is used, so the next start's count can be checked as exactly
            // one higher.
            int session = G.serv.saveload.sessionNumber;
            try {
                Program.Click("Canvas/Main Menu(Clone)/Other Panel/Buttons/Options");
                TestGame.Frames(1, 1f / 30);
                Control<Slider>("Music Slider").value = 0.2f;
                Control<Slider>("SFX Slider").value = 0.75f;
                Control<Dropdown>("Time Dropdown").value = 1;
                // The dropdown's index for a language is its index in allLanguages.
                Control<Dropdown>("Language Dropdown").value = LocalizationService.allLanguages.IndexOf("es");
                TestGame.Frames(2, 1f / 30);
                // Two frames after the change, the menu's version label already reads in Spanish.
                Assert.Contains("Versión 1.0.4", Program.Screen());
                // Closing the popup is what writes the preferences.
                Program.Click(POPUP + "Close Button");
                TestGame.Frames(1, 1f / 30);

                // A separate host start with a fresh data folder, given only copies of the
                // in-process game's preference files.
                var run = new HostRun();
                Directory.CreateDirectory(Path.Combine(run.dataDir, "prefs"));
                foreach (var file in Directory.GetFiles(Path.Combine(Application.persistentDataPath, "prefs"))) {
                    File.Copy(file, Path.Combine(run.dataDir, "prefs", Path.GetFileName(file)));
                }
                run.Run("frames 10", "click Canvas/Main Menu(Clone)/Other Panel/Buttons/Options", "frames 1", "screen", "quit");
                Assert.Contains("Music Slider [slider 0.2]", run.output);
                Assert.Contains("SFX Slider [slider 0.75]", run.output);
                Assert.Contains(">Español", run.output);
                Assert.Contains("Version \"Versión 1.0.4 (v20160914)\"", run.output);
                string prefs = File.ReadAllText(Path.Combine(run.dataDir, "prefs", "prefs.txt"));
                Assert.Matches("timeformat: ?\"H24\"", prefs);
                // The \b keeps, for example, session 12 from matching 123.
                Assert.Matches("session: ?" + (session + 1) + "\\b", prefs);
            } finally {
                // Restores defaults (volumes 0.5, 12-hour clock, no chosen language, the default
                // language loaded) and saves them, so the file on disk doesn't carry into other
                // tests.
                game.music = game.sfx = 0.5f;
                game.timeformat = GamePreferences.TimeFormat.H12;
                game.langid = null;
                G.serv.loc.SwitchAndLoadLanguage(LocalizationService.defaultLang);
                G.serv.saveload.player.SavePrefs();
            }
        }

        [Fact]
        public void NumbersFollowTheLanguageAndTimesTheClockFormat() {
            TestGame.Start();
            var game = G.serv.saveload.player.prefs.game;
            try {
                // Before any language is chosen, numbers are grouped the default language's way,
                // with commas.
                Assert.Equal("1,234,568", Loc.FormatNumber(1234568));
                Assert.Equal("1:30 PM", Loc.TimeFromHourOfDay(13.5f));
                // 0.25 of an hour is 15 minutes, and hour 0 reads as 12 AM.
                Assert.Equal("12:15 AM", Loc.TimeFromHourOfDay(0.25f));
                // The preference fields are changed directly, without saving; the formatting below
                // already follows them.
                game.langid = "de";
                game.timeformat = GamePreferences.TimeFormat.H24;
                Assert.Equal("1.234.568", Loc.FormatNumber(1234568));
                Assert.Equal("13:30", Loc.TimeFromHourOfDay(13.5f));
            } finally {
                game.langid = null;
                game.timeformat = GamePreferences.TimeFormat.H12;
            }
        }
    }
}
