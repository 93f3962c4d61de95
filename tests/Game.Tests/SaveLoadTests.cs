/*
 * Save and load: a session saved from the HUD loads back from the main menu after a restart, and
 * every manager's data written to a save file reads back into a new session as it was written.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Game.Screens;
using MideTra.SION;
using Xunit;
using G = Game.Game;

namespace Game.Tests
{
    public class SaveLoadTests
    {
        /// <summary>The session's screen without the clock's time, which runs on while a load ends,
        /// and the tween library's object, which the first tween (the autosave's ticker) makes.</summary>
        static string Session(string output) {
            string screen = output.Substring(output.LastIndexOf("Canvas\n  Flyout Container"));
            return Regex.Replace(screen, "TimeText \"[^\"]*\"", "TimeText").Replace("LeanTween\n", "");
        }

        const string POPUP = "Canvas/Load Save Popup(Clone)/Panel";
        const string SLOT = POPUP + "/Body/Container/Save File Panel(Clone)";

        [Fact]
        public void ASessionSavedFromTheHudLoadsBackFromTheMenuAfterARestart() {
            var run = new HostRun().Run("frames 10", "click Canvas/Main Menu(Clone)/Menu Panel/Buttons/Start",
                "click Canvas/New Game Popup(Clone)/Panel/Panel/Ok Button", "frames 300", "key Space", "key F5", "frames 90",
                "click Canvas/Clock(Clone)/Save", "type \"" + POPUP + "/Body/Container/New Save Panel(Clone)/Name Text\" tower",
                "click " + POPUP + "/Ok Button", "frames 2", "screen", "click Canvas/Clock(Clone)/Quit", "frames 5", "screen", "quit");
            string saved = Session(run.output.Substring(0, run.output.LastIndexOf("Canvas\n")));
            Assert.Contains("Load [button]", run.output.Substring(run.output.LastIndexOf("Canvas\n")));

            // F5's autosave went to the first slot; the quit's, the newest, to the second: deleted
            // from the popup, it leaves the named save on top.
            run.Run("frames 10", "click Canvas/Main Menu(Clone)/Menu Panel/Buttons/Load", "click " + SLOT,
                "click " + POPUP + "/Delete Button", "click Canvas/Ok Cancel Popup(Clone)/Panel/Ok Button", "frames 2", "screen",
                "click " + SLOT, "click " + POPUP + "/Ok Button", "frames 150", "key Space", "screen", "quit");
            string list = run.output.Substring(0, run.output.LastIndexOf("Canvas\n"));
            Assert.Contains("Name \"tower\"", list);
            Assert.Contains("Name \"Autosave 1\"", list);
            Assert.DoesNotContain("Name \"Autosave 2\"", list);
            Assert.Equal(saved, Session(run.output));
            Assert.Contains("TimeText \"8:", run.output);
        }

        [Fact]
        public void EveryManagersDataReadsBackAsItWasWritten() {
            TestSession.Start();
            try {
                G.ctx.clock.SetSpeedFast();
                TestGame.Frames(600, 1f);
                Assert.NotEqual<int>(G.serv.globals.settings.newgame.startup[0].startingMoney, G.ctx.sim.player.cash);
                var file = G.ctx.CreateSaveFile("roundtrip");
                Assert.True(G.serv.saveload.SaveGame(file, null));
                G.ctx.QuitGame();

                // Only the load's own sequenced steps run, so no frame moves the loaded session
                // before it is saved again.
                G.serv.screens.Push(new GSLoadGame("roundtrip"));
                for (int i = 0; i < 1000 && !G.ctx.Initialized; i++) G.serv.sequencer.Update();
                var again = G.ctx.CreateSaveFile("roundtrip").data;

                var differing = new List<string>();
                foreach (string manager in file.data.Keys) {
                    var before = (Hashtable)file.data[manager];
                    var after = again[manager] as Hashtable ?? new Hashtable();
                    foreach (string key in before.Keys) {
                        if (SION.Print(before[key]) != SION.Print(after[key])) differing.Add(manager + "." + key);
                    }
                }
                Assert.Empty(differing);
                Assert.Equal(file.data.Count, again.Count);
            } finally {
                G.ctx.QuitGame();
                TestGame.Frames(2, 1f / 30);
                G.serv.saveload.DeleteGame("roundtrip");
            }
        }
    }
}
