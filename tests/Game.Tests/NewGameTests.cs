/*
 * New game, through the host: the main menu's Start, the New Game popup's name, starting
 * condition and lot size, and the session that starts from them.
 */
using Game.Session.Entities;
using Xunit;
using G = Game.Game;

namespace Game.Tests
{
    public class NewGameTests
    {
        const string POPUP = "Canvas/New Game Popup(Clone)/Panel";

        /// <summary>
        /// Uses the shared in-process game and leaves the New Game popup open for the caller.
        /// </summary>
        static void OpenPopup() {
            TestGame.Start();
            Program.Run("click Canvas/Main Menu(Clone)/Menu Panel/Buttons/Start");
        }

        [Fact]
        public void StartGameRunsASessionWithTheChosenConditionLotAndStartingLot() {
            OpenPopup();
            try {
                Program.Run("type \"" + POPUP + "/Name Panel/Name Text\" Sky Needle");
                // Index 1 of the starting-condition dropdown; this is the choice expected to start
                // the player with 1,000,000.
                Program.Run("set \"" + POPUP + "/Options Panel/Dropdown\" 1");
                // Index 1 of the lot-size dropdown, which is expected to put the grid's left edge
                // at -60.
                Program.Run("set \"" + POPUP + "/Lot Size Panel/Dropdown\" 1");
                Program.Run("click " + POPUP + "/Panel/Ok Button");
                // Thirty frames are given for the session to load before the loading popup is
                // checked for.
                Program.Frames(30);

                var screen = Program.Screen();
                Assert.DoesNotContain("Loading Popup", screen);
                Assert.Contains("MoneyText [button] \"1,000,000\"", screen);
                Assert.Contains("menu.floors [button] \"Floors\"", screen);
                Assert.Equal("Sky Needle", G.ctx.scenario.name);
                Assert.Equal(-60, G.ctx.board.grid.mapleft);
                foreach (var template in new[] { "path-stairs", "support-construction", "closet-powermeter-l1", "closet-electrical", "spawner-busstop" }) {
                    Assert.True(G.ctx.entityman.UnitExistsByTemplate(template), template);
                }
                var busstop = System.Linq.Enumerable.First(G.ctx.entityman.GetCachedEntitiesByTemplateUnsafe("spawner-busstop"));
                // The bus stop stands at -59, one cell in from the lot's left edge of -60.
                Assert.Equal(-59, busstop.data.placement.gridpos.x);

                // The sim clock must advance while running, stop after Space pauses it, and run
                // again after the clock's SpeedButton2.
                float before = G.ctx.clock.elapsedSimSeconds;
                Program.Frames(30);
                Assert.True(G.ctx.clock.elapsedSimSeconds > before);
                Program.Run("key Space");
                float paused = G.ctx.clock.elapsedSimSeconds;
                Program.Frames(30);
                Assert.Equal(paused, G.ctx.clock.elapsedSimSeconds);
                // The paused screen is expected to show an Overlay row.
                Assert.Contains("      Overlay\n", Program.Screen());
                Program.Run("click Canvas/Clock(Clone)/SpeedButton2");
                Program.Frames(30);
                Assert.True(G.ctx.clock.elapsedSimSeconds > paused);
            } finally {
                // Pops the session screen even when an assertion fails, so the next test starts
                // from the menu.
                TestSession.End();
            }
        }

        [Fact]
        public void EscapeAfterEditingTheNameEndsTheEditAndASecondEscapeCloses() {
            OpenPopup();
            Program.Run("type \"" + POPUP + "/Name Panel/Name Text\" Sky Needle");
            // With the name being edited, the first Escape ends the edit and must leave the popup
            // open.
            Program.Run("key Escape");
            Assert.Contains("New Game Popup(Clone)", Program.Screen());
            Program.Run("key Escape");
            Assert.DoesNotContain("New Game Popup(Clone)", Program.Screen());
            Assert.Contains("Main Menu(Clone)", Program.Screen());
        }
    }
}
