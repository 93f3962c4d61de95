/*
 * Building through the host: the ribbon's buttons, each input mode, the pointer turned into grid
 * cells by the camera, the charges, and the refusals with their reasons and no charge.
 */
using System.Linq;
using Xunit;
using G = Game.Game;

namespace Game.Tests
{
    /// <summary>
    /// Each test starts a session and ends it in finally, so a failed assert still tears the
    /// session down before the next test runs.
    /// </summary>
    public class BuildingTests
    {
        /// <summary>
        /// RIBBON holds the building menus; bulldoze lives in another button group and is clicked
        /// by its own full path.
        /// </summary>
        const string RIBBON = "Canvas/Ribbon(Clone)/Main Panel/Ribbon Button Group(Clone)[1]/";
        const string SUB = "Canvas/Ribbon(Clone)/Subpanel/";

        /// <summary>
        /// This is read from the player on every use, so each assert sees the balance as it stands
        /// after the preceding commands.
        /// </summary>
        static int Cash => G.ctx.sim.player.cash;

        static void Mouse(float x, int floor) => TestGame.Mouse(x, floor);
        static void Click(float x, int floor) => TestGame.Click(x, floor);
        static int Count(string template) => TestGame.Count(template);

        /// <summary>
        /// Returns null while the placement hint is hidden; otherwise the dump line just after the
        /// "Placement Mouseover" heading, which is the hint's Text line that the asserts compare
        /// whole.
        /// </summary>
        static string Hint() {
            var hint = G.ctx.hud.placementmo;
            return hint.showing ? Program.Screen().Split('\n').SkipWhile(l => !l.Contains("Placement Mouseover")).ElementAt(1) : null;
        }

        [Fact]
        public void EachModePlacesFromItsRibbonButtonAndCharges() {
            TestSession.Start();
            try {
                // Every charge below is asserted against this balance, taken before anything is
                // built.
                int cash = Cash;
                // Floors painted over a drag along floor 1.
                Program.Run("click " + RIBBON + "menu.floors");
                Mouse(0, 1);
                Program.Run("down");
                Mouse(0.2f, 1);
                // The drag covers cells 0 to 6 of floor 1, which is seven cells: 7 * 500 = 3500 is
                // taken off below.
                for (int x = 1; x <= 6; x++) Mouse(x, 1);
                Program.Run("up");
                Program.Run("key Escape");
                Assert.True(G.ctx.board.grid.FindGridCell(new global::Game.Session.Board.GridPos(6, 1)).hasFloor);
                Assert.Equal(cash - 7 * 500, Cash);

                // Stairs joining floors 0 and 1, and an elevator shaft of two.
                Program.Run("click " + RIBBON + "menu.transport");
                Program.Run("click " + SUB + "menu.stairs");
                Program.Run("mouse 1040 400");
                Program.Run("down");
                Program.Run("up");
                Program.Run("click " + SUB + "menu.elevator");
                Click(6, 0);
                Click(6, 1);
                // After this press and release of button 1, the assert below requires the default
                // mode to be back on top of the input stack.
                Program.Run("down 1");
                Program.Run("up 1");
                Assert.Equal(1 + 1, Count("path-stairs"));
                Assert.Equal(2, Count("path-elevator"));
                Assert.IsType<global::Game.Session.Input.DefaultInputMode>(G.serv.input.Peek());

                // A basement meter, power lines from the starting closet, and their removal.
                Program.Run("click " + RIBBON + "menu.utilities");
                Program.Run("click " + SUB + "menu.util.powermeter");
                Click(4.5f, -1);
                Program.Run("click " + SUB + "menu.util.addpower");
                Mouse(6, 0);
                Program.Run("down");
                for (int x = 5; x >= 3; x--) Mouse(x, 0);
                Program.Run("up");
                var power = global::Game.Session.Board.RangeType.UtilPower;
                // Cell 3 is the last cell of the stroke from 6, so finding a pipe there shows the
                // whole drag was laid.
                Assert.True(G.ctx.sim.infra.DoesHavePipe(power, new global::Game.Session.Board.GridPos(3, 0)));
                Program.Run("click " + SUB + "menu.util.delpower");
                Click(3, 0);
                Assert.False(G.ctx.sim.infra.DoesHavePipe(power, new global::Game.Session.Board.GridPos(3, 0)));

                // Wallpaper, an office space through its sub-ribbon, and a support unit through the
                // building services.
                Program.Run("click " + RIBBON + "menu.decor");
                Program.Run("click " + SUB + "menu.wallpaper.stripes");
                Click(-4, 0);
                Program.Run("click " + RIBBON + "menu.offices");
                Program.Run("click " + SUB + "menu.space.office");
                Click(0.5f, -1);
                Program.Run("click " + RIBBON + "menu.services");
                Program.Run("click Canvas/Services Dialog(Clone)/Scroll View/Contents/Services Dialog Entry(Clone)[3]");
                Click(-1.5f, 0);
                Assert.Equal(2, Count("closet-powermeter-l1"));
                Assert.Equal(1, Count("space-office"));
                Assert.Equal(1, Count("support-janitor"));
                Assert.Equal("stripes", G.ctx.entityman.Find(G.ctx.board.grid.FindGridCell(new global::Game.Session.Board.GridPos(-4, 0)).wallId).data.floor.wallpaperid);
                // The pipes are charged a stroke cell each: cells 5, 4 and 3; 6 came with 5.
                Assert.Equal(cash - 7 * 500 - 2000 - 2 * 3000 - 5000 - 3 * 100 - 100 - 1000 - 3000, Cash);

                // Delete takes the office space away, with nothing back.
                int before = Cash;
                Program.Run("click Canvas/Ribbon(Clone)/Main Panel/Ribbon Button Group(Clone)[2]/menu.bulldoze");
                Click(0, -1);
                Assert.Equal(0, Count("space-office"));
                // The bulldozed office neither refunds nor charges anything, so the balance is
                // unchanged.
                Assert.Equal(before, Cash);
            } finally {
                TestSession.End();
            }
        }
    
        [Fact]
        public void RefusedPlacementsShowTheirReasonAndChargeNothing() {
            TestSession.Start();
            try {
                int cash = Cash;
                Program.Run("click " + RIBBON + "menu.offices");
                Program.Run("click " + SUB + "menu.space.office");
                Click(0.5f, 3);
                // The screen dump quotes the Text string with newlines escaped and indents it by
                // four spaces, so the expected line carries a literal backslash-n.
                Assert.Equal("    Text \"This needs a floor under it.\\n\"", Hint());
                Click(-2.5f, -1);
                Assert.Equal("    Text \"Something is already here.\\n\"", Hint());
                // Adding 100 - cash leaves exactly 100, whatever the balance was at the start; the
                // office then fails on money, and the amount is given back further down.
                G.ctx.sim.player.DoAdd(100 - cash, global::Game.Session.Sim.Reason.Debug_remove_Money);
                Click(0.5f, -1);
                // Only the start of this message is fixed, so just its opening is compared.
                Assert.StartsWith("    Text \"Not enough money.", Hint());
                Assert.Equal(0, Count("space-office"));
                Assert.Equal(100, Cash);
                G.ctx.sim.player.DoAdd(cash - 100, global::Game.Session.Sim.Reason.Debug_give_Money);

                Program.Run("click " + RIBBON + "menu.transport");
                Program.Run("click " + SUB + "menu.elevator");
                Click(0, 1);
                Assert.Equal("    Text \"This needs a floor under it.\\n\"", Hint());
                Click(0, -1);
                Assert.Equal("    Text \"Elevators start on the ground floor and stack up or down.\"", Hint());
                Program.Run("click " + RIBBON + "menu.floors");
                Click(16, 0);
                Assert.Equal("    Text \"Outside the lot.\"", Hint());
                // None of the refused clicks placed anything or charged anything.
                Assert.Equal(0, Count("path-elevator"));
                Assert.Equal(cash, Cash);
            } finally {
                TestSession.End();
            }
        }
    }
}
