/*
 * Start and main menu, through the host: Game.Start(), the services' initialization and the
 * menu the main-menu screen builds; the HUD's Quit back to it.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
    public class MainMenuTests
    {
        /// <summary>
        /// Hierarchy path of the main-menu object under the Canvas; the "(Clone)" suffix is the
        /// name Unity gives an instantiated prefab, and commands reach its buttons by appending
        /// slash-separated child names.
        /// </summary>
        const string MENU = "Canvas/Main Menu(Clone)";

        [Fact]
        public void StartShowsTheMainMenuAndQuitStopsTheHost() {
            // "frames 10" gives the menu time to be built before the first dump; the trailing
            // "frames 5" and "screen" are expected never to run, which the single-match assertion
            // below checks.
            var run = new HostRun().Run("frames 10", "screen", "click " + MENU + "/Other Panel/Buttons/Quit", "frames 5", "screen");
            Assert.Equal(0, run.exitCode);
            foreach (var button in new[] { "Start", "Scenarios", "Tutorial", "Options", "Quit" }) {
                // The eight-space indent and the trailing newline pin each button to its depth in
                // the dump, so a label that only starts with the name, or the same name at another
                // depth, doesn't match.
                Assert.Contains("        " + button + " [button]\n", run.output);
            }
            // Load is expected disabled here, while the Load test writes a save file first and
            // expects it enabled.
            Assert.Contains("Load [button, disabled]", run.output);
            Assert.Contains("Mods [button]", run.output);
            Assert.Contains("Version \"Version 1.0.4 (v20160914)\"", run.output);
            // Quit ends the host before the second screen command.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(run.output, "Main Menu\\(Clone\\)"));
        }

        [Fact]
        public void TheHudsQuitAutosavesToTheMenuAndASecondNewGameStartsAsTheFirstDid() {
            // One play-through: open the New Game popup, accept it, wait 300 frames for the
            // session, press Space, dump the screen, then leave through the clock's Quit and dump
            // the menu again.
            string[] session = { "click " + MENU + "/Menu Panel/Buttons/Start", "click Canvas/New Game Popup(Clone)/Panel/Panel/Ok Button",
                "frames 300", "key Space", "screen", "click Canvas/Clock(Clone)/Quit", "frames 5", "screen" };
            // The script is an initial menu dump, the session twice, then the menu's Quit, so five
            // dumps are printed: menu, game, menu, game, menu.
            var run = new HostRun().Run(new[] { "frames 10", "screen" }.Concat(session).Concat(session)
                .Append("click " + MENU + "/Other Panel/Buttons/Quit").ToArray());
            Assert.Equal(0, run.exitCode);
            // Each HUD Quit autosaves, and after the second session a file named "Autosave 2.sion"
            // is expected under saves.
            Assert.True(File.Exists(Path.Combine(run.dataDir, "saves", "Autosave 2.sion")));
            Assert.DoesNotMatch("(?i)error|exception", run.errors);
            // Back on the menu, only the objects the game started with are left; the second session
            // shows what the first did, but for the backdrop's random buildings and clouds.
            var screens = run.output.Split("\nCanvas\n").Select(s => Regex.Replace(s, "#\\d+|\"\\d+:\\d+ [AP]M\"", "")).ToArray();
            Assert.Equal(5, screens.Length);
            // The mouse-over service keeps its container; Load is enabled by the autosave.
            string Menu(string screen) => Regex.Replace(screen, "^Canvas\n|  MouseOvers\n|Load \\[.*\\n.*", "").TrimEnd();
            Assert.Equal(Menu(screens[0]), Menu(screens[2]));
            Assert.Equal(Menu(screens[2]), Menu(screens[4]));
            // In multiline mode this removes each whole line, at any indent, that starts with
            // backdrop, building-, rock or cloud.
            string Steady(string screen) => Regex.Replace(screen, "(?m)^ *(backdrop|building-|rock|cloud).*\n", "");
            // Checks that this piece really is a game screen, so the equality below is not two
            // menus compared.
            Assert.Contains("Clock(Clone)", screens[1]);
            Assert.Equal(Steady(screens[1]), Steady(screens[3]));
        }

        [Fact]
        public void EscapeRemovesTheTopPopup() {
            var run = new HostRun().Run("frames 10", "click " + MENU + "/Other Panel/Buttons/Options", "frames 2", "screen",
                "key Escape", "frames 2", "screen", "quit");
            // screens[0] holds the dump taken with the popup open, and screens[1] the one taken
            // after Escape.
            var screens = run.output.Split("\nCanvas\n");
            Assert.Contains("Options Popup(Clone)", screens[0]);
            Assert.DoesNotContain("Options Popup(Clone)", screens[1]);
        }

        [Fact]
        public void LoadIsEnabledOnceASaveExistsAndADamagedSaveLeavesTheMenuShowing() {
            // The run object is made before running so its data folder can be prepared first.
            var run = new HostRun();
            Directory.CreateDirectory(Path.Combine(run.dataDir, "saves"));
            // An unfinished document that cannot be parsed as a save.
            File.WriteAllText(Path.Combine(run.dataDir, "saves", "tower.sion"), "{ board: { grid");
            // Clicking the save's panel selects it, and Ok then tries to load it.
            run.Run("frames 10", "screen", "click " + MENU + "/Menu Panel/Buttons/Load",
                "click Canvas/Load Save Popup(Clone)/Panel/Body/Container/Save File Panel(Clone)",
                "click Canvas/Load Save Popup(Clone)/Panel/Ok Button", "frames 10", "screen", "quit");
            Assert.Contains("Load [button]", run.output);
            // The warning names the save without its ".sion" extension.
            Assert.Contains("Warning: Failed to load file tower", run.errors);
            // Only the last dump, taken after the failed load, is checked.
            string after = run.output.Substring(run.output.LastIndexOf("Canvas\n"));
            Assert.Contains("Main Menu(Clone)", after);
            Assert.DoesNotContain("Loading Popup", after);
        }

        [Fact]
        public void BetaDataIsCopiedIntoAnEmptyDataFolder() {
            var run = new HostRun();
            // The data folder exists but is empty, which is the case in which the beta folder's
            // contents are copied.
            Directory.CreateDirectory(run.dataDir);
            // The beta folder sits beside the data folder, under the same name with " Beta"
            // appended.
            Directory.CreateDirectory(Path.Combine(run.dataDir + " Beta", "prefs"));
            File.WriteAllText(Path.Combine(run.dataDir + " Beta", "prefs", "beta.txt"), "kept");
            run.Run("frames 2", "quit");
            Assert.Equal("kept", File.ReadAllText(Path.Combine(run.dataDir, "prefs", "beta.txt")));
        }
    }
}
