/*
 * Tutorials, through the host: picking the shipped one in the tutorials popup loads its start file
 * (a saved game), where the HUD's Save is off, and runs its steps in turn: each shows its text and
 * arrow and waits for the player's action (a floor, then a janitor's closet) before the next; its
 * exit hides them and records the tutorial as done in the progress file, and the menu then sets
 * the store's achievement for every tutorial done.
 */
using System.IO;
using Xunit;

namespace Game.Tests
{
    public class TutorialServiceTests
    {
        const string RIBBON = "click Canvas/Ribbon(Clone)/Main Panel/Ribbon Button Group(Clone)[1]/";

        [Fact]
        public void TheTutorialAdvancesOnThePlayersActionsAndIsRecordedWhenItExits() {
            var run = new HostRun().Run(
                "frames 10", "click Canvas/Main Menu(Clone)/Other Panel/Buttons/Tutorial", "frames 1",
                "click Canvas/Tutorials Popup(Clone)/Panel/Tutorials/tut.basics", "frames 30", "frames 300", "screen",
                RIBBON + "menu.floors", "mouse 982 472", "down", "mouse 1027 472", "up", "down 1", "up 1", "frames 5", "screen",
                RIBBON + "menu.services", "click \"Canvas/Services Dialog(Clone)/Scroll View/Contents/Services Dialog Entry(Clone)[3]\"",
                "mouse 914 337", "down", "up", "down 1", "up 1", "click Canvas/Clock(Clone)/SpeedButton3", "frames 900", "screen",
                "click Canvas/Clock(Clone)/Quit", "frames 10", "quit");
            var screens = run.output.Split("\nCanvas\n");
            const string floors = "Text \"Welcome to your lot! A tower grows one floor at a time";
            Assert.Contains(floors, screens[0]);
            Assert.Contains("\n  Arrow Down(Clone)\n  Highlight(Clone)\n", screens[0]);
            Assert.DoesNotContain("Tutorials Popup", screens[0]);
            Assert.Contains("Save [button, disabled]", screens[0]);
            Assert.Contains("Text \"Well done. Someone has to keep the tower clean", screens[1]);
            Assert.DoesNotContain(floors, screens[1]);
            Assert.DoesNotContain("Highlight(Clone)", screens[1]);
            Assert.DoesNotContain("Info(Clone)", screens[2]);
            Assert.DoesNotContain("Arrow Down(Clone)", screens[2]);
            Assert.Contains("tut.basics: true", File.ReadAllText(Path.Combine(run.dataDir, "prefs", "gameplay.txt")));
            // Every tutorial done, the menu it returns to sets the store achievement.
            Assert.Contains("Store: achievement ACH_TUTORIALS set", run.errors);
        }
    }
}
