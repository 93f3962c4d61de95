/*
 * Tutorials, through the host: picking one in the tutorials popup loads its start file and, once
 * the session is up, runs its actions in turn (a grid highlight shows, a pause runs); its exit
 * action stops it, hides the highlight and records it as done in the progress file.
 * The host reads the game's data with the tutorial of Data/Tutorials in place of the shipped ones.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

namespace Game.Tests
{
    public class TutorialServiceTests
    {
        static void CopyDir(string from, string to) {
            foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories)) {
                string target = Path.Combine(to, Path.GetRelativePath(from, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
        }

        static HostRun RunWithTutorials(string[] commands, [CallerFilePath] string here = "") {
            string app = Path.Combine(Path.GetTempPath(), "game-tests-app-" + Guid.NewGuid().ToString("N"));
            CopyDir(Path.Combine(AppContext.BaseDirectory, "Data"), app);
            CopyDir(Path.Combine(Path.GetDirectoryName(here), "Data", "Tutorials"), Path.Combine(app, "StreamingAssets", "Tutorials"));
            var saved = Environment.GetEnvironmentVariable("GAME_APP_DIR");
            Environment.SetEnvironmentVariable("GAME_APP_DIR", app);
            try {
                return new HostRun().Run(commands);
            } finally {
                Environment.SetEnvironmentVariable("GAME_APP_DIR", saved);
                Directory.Delete(app, true);
            }
        }

        [Fact]
        public void APickedTutorialRunsItsActionsAndIsRecordedWhenItExits() {
            var run = RunWithTutorials(new[] {
                "frames 10", "click Canvas/Main Menu(Clone)/Other Panel/Buttons/Tutorial", "frames 1",
                "click Canvas/Tutorials Popup(Clone)/Panel/Tutorials/tut.test", "frames 30", "screen",
                "frames 300", "screen", "quit" });
            var screens = run.output.Split("\nCanvas\n");
            Assert.Contains("\n  Highlight(Clone)\n", screens[0]);
            Assert.DoesNotContain("Tutorials Popup", screens[0]);
            Assert.DoesNotContain("Highlight(Clone)", screens[1]);
            Assert.Contains("tut.test", File.ReadAllText(Path.Combine(run.dataDir, "prefs", "gameplay.txt")));
        }
    }
}
