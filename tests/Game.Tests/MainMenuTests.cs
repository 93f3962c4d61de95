/*
 * Start and main menu, through the host: Game.Start(), the services' initialization and the
 * menu the main-menu screen builds.
 */
using System.IO;
using Xunit;

namespace Game.Tests
{
    public class MainMenuTests
    {
        const string MENU = "Canvas/Main Menu(Clone)";

        [Fact]
        public void StartShowsTheMainMenuAndQuitStopsTheHost() {
            var run = new HostRun().Run("frames 10", "screen", "click " + MENU + "/Other Panel/Buttons/Quit", "frames 5", "screen");
            Assert.Equal(0, run.exitCode);
            foreach (var button in new[] { "Start", "Scenarios", "Tutorial", "Options", "Quit" }) {
                Assert.Contains("        " + button + " [button]\n", run.output);
            }
            Assert.Contains("Load [button, disabled]", run.output);
            Assert.Contains("Mods [button]", run.output);
            Assert.Contains("Version \"Version 1.0.4 (v20160914)\"", run.output);
            // Quit ends the host before the second screen command.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(run.output, "Main Menu\\(Clone\\)"));
        }

        [Fact]
        public void EscapeRemovesTheTopPopup() {
            var run = new HostRun().Run("frames 10", "click " + MENU + "/Other Panel/Buttons/Options", "frames 2", "screen",
                "key Escape", "frames 2", "screen", "quit");
            var screens = run.output.Split("\nCanvas\n");
            Assert.Contains("Options Popup(Clone)", screens[0]);
            Assert.DoesNotContain("Options Popup(Clone)", screens[1]);
        }

        [Fact]
        public void LoadIsEnabledOnceASaveExistsAndADamagedSaveLeavesTheMenuShowing() {
            var run = new HostRun();
            Directory.CreateDirectory(Path.Combine(run.dataDir, "saves"));
            File.WriteAllText(Path.Combine(run.dataDir, "saves", "tower.sion"), "{ board: { grid");
            run.Run("frames 10", "screen", "click " + MENU + "/Menu Panel/Buttons/Load",
                "click Canvas/Load Save Popup(Clone)/Panel/Body/Container/Save File Panel(Clone)",
                "click Canvas/Load Save Popup(Clone)/Panel/Ok Button", "frames 10", "screen", "quit");
            Assert.Contains("Load [button]", run.output);
            Assert.Contains("Warning: Failed to load file tower", run.errors);
            string after = run.output.Substring(run.output.LastIndexOf("Canvas\n"));
            Assert.Contains("Main Menu(Clone)", after);
            Assert.DoesNotContain("Loading Popup", after);
        }

        [Fact]
        public void BetaDataIsCopiedIntoAnEmptyDataFolder() {
            var run = new HostRun();
            Directory.CreateDirectory(run.dataDir);
            Directory.CreateDirectory(Path.Combine(run.dataDir + " Beta", "prefs"));
            File.WriteAllText(Path.Combine(run.dataDir + " Beta", "prefs", "beta.txt"), "kept");
            run.Run("frames 2", "quit");
            Assert.Equal("kept", File.ReadAllText(Path.Combine(run.dataDir, "prefs", "beta.txt")));
        }
    }
}
