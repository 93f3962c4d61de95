/*
 * The services start and stop together: Initialize calls back once, and only after the services
 * that load asynchronously (language, scenarios, tutorials) have loaded; Release stops every
 * service, from the first made to the last. The Prolog service consults its checks into the
 * knowledge base, and the mods options' console toggle turns the console's key on and off.
 */
using System.Text.RegularExpressions;
using Game.Services;
using Game.UI.Popups;
using Prolog;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using G = Game.Game;

namespace Game.Tests
{
    public class ServiceContextTests
    {
        [Fact]
        public void TheMenuComesOnceWhenTheAsyncServicesHaveLoaded() {
            // Streamed files arrive a frame after they are asked for: none has on the first frame.
            var run = new HostRun().Run("frames 1", "screen", "frames 9", "screen", "quit");
            var screens = run.output.Split("\nCanvas\n");
            Assert.DoesNotContain("Main Menu(Clone)", screens[0]);
            Assert.Single(Regex.Matches(screens[1], "Main Menu\\(Clone\\)"));
            Assert.Contains("Start [button]", screens[1]);
        }

        [Fact]
        public void PrologLoadsItsChecksAndTheConsoleToggleSetsItsKeyAndIsKept() {
            TestGame.Start();
            Assert.Contains(GameObject.Find("GlobalKB").GetComponent<KB>().KnowledgeBase.sources, s => s.Contains("Integrity checks"));
            const string TOGGLE = "Canvas/Mods Options Popup(Clone)/Panel/Container/Options/Console Toggle";
            try {
                G.serv.dialogs.AddPopup<ModsOptionsPopup>();
                Assert.False(GameObject.Find(TOGGLE).GetComponent<Toggle>().isOn);
                Program.Run("click \"" + TOGGLE + "\"");
                Assert.True(G.serv.prolog.IsConsoleEnabled);
                Assert.Equal(KeyCode.F2, GameObject.Find("Prolog").GetComponent<PrologConsole>().ActivationKey);
                Program.Run("click \"Canvas/Mods Options Popup(Clone)/Panel/Close Button\"");
                G.serv.dialogs.AddPopup<ModsOptionsPopup>();
                Assert.True(GameObject.Find(TOGGLE).GetComponent<Toggle>().isOn);
                Program.Run("click \"" + TOGGLE + "\"");
                Assert.Equal(KeyCode.None, GameObject.Find("Prolog").GetComponent<PrologConsole>().ActivationKey);
            } finally {
                while (G.serv.dialogs.TopPopupUnsafe != null) G.serv.dialogs.RemoveTopPopup();
            }
        }

        [Fact]
        public void ReleaseStopsEveryService() {
            // A second set of services beside the running game's; the statics it takes over are
            // given back at the end.
            TestGame.Start();
            var loc = Loc.instance;
            var (l, p, lp, pc) = (HighriseInterop.LocCallback, HighriseInterop.PrintCallback,
                HighriseInterop.PrintLocCallback, HighriseInterop.PrintColumnsCallback);
            var serv = new ServiceContext();
            try {
                bool ready = false;
                serv.Initialize(() => ready = true);
                for (int i = 0; i < 30 && !ready; i++) TestGame.Frames(1, 1f / 30);
                Assert.True(ready);

                serv.Release();
                Assert.Null(serv.globals.settings);
                Assert.Null(serv.saveload.player);
                Assert.Null(Loc.instance);
                Assert.Null(serv.scenarios.settings);
                Assert.Null(serv.tutorial.settings);
                Assert.Null(HighriseInterop.PrintCallback);
            } finally {
                typeof(Loc).GetProperty("instance").SetValue(null, loc);
                (HighriseInterop.LocCallback, HighriseInterop.PrintCallback,
                    HighriseInterop.PrintLocCallback, HighriseInterop.PrintColumnsCallback) = (l, p, lp, pc);
            }
        }
    }
}
