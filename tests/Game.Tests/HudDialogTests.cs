/*
 * The HUD's dialogs through the host: the money and loan buttons open the cashflow, rent and loans
 * popups, whose actions change the session (a loan past the cap is refused); selecting a unit or a
 * person opens its info dialog, where a unit is renamed, its rent shown at the rent level, the
 * unit renovated and its tenant evicted with a flyout over it; the favors and buzz buttons open
 * the consultants and golden ages, where an office is placed, an upgrade bought (the lot's
 * height) and an age entered.
 */
using System.Globalization;
using System.Linq;
using Game.Services;
using Game.Session.Entities;
using Game.Session.Input;
using Game.Session.Sim;
using Xunit;
using G = Game.Game;

namespace Game.Tests
{
    /// <summary>
    /// Most tests drive the session in this process through Program.Run commands; the tests built
    /// on HostRun start a fresh game in a separate host and check the screen it printed.
    /// </summary>
    public class HudDialogTests
    {
        const string CLOCK = "Canvas/Clock(Clone)/";
        /// <summary>
        /// The path opens a quote, and callers close it after the card's index and child, because
        /// the names contain spaces.
        /// </summary>
        const string CARDS = "\"Canvas/Loans Dialog(Clone)/Panel/Scroll View/Contents/Loan Card(Clone)";
        const string UNIT = "Canvas/UnitInfoDialog(Clone)/";

        static int Cash => G.ctx.sim.player.cash;

        static void ClosePopups() {
            while (G.serv.dialogs.TopPopupUnsafe != null) G.serv.dialogs.RemoveTopPopup();
        }

        /// <summary>
        /// Leaves the session with no popups and with the default input mode, the state each
        /// in-process test here starts from.
        /// </summary>
        static void Start() {
            TestSession.Start();
            ClosePopups();
            DefaultInputMode.Start(false);
        }

        static void End() {
            ClosePopups();
            TestSession.End();
        }

        /// <summary>
        /// Turns a column offset x and a floor into screen pixels, 45 px per unit of x and 135 per
        /// floor from (982.5, 337.5), then presses and releases: Click(0.5f, -1) points at (1005,
        /// 202.5) and Click(-3.5f, 0) at (825, 337.5). The invariant culture keeps the decimal
        /// separator a dot.
        /// </summary>
        static void Click(float x, int floor) {
            Program.Run(string.Format(CultureInfo.InvariantCulture, "mouse {0} {1}", 982.5f + 45 * x, 337.5f + 135 * floor));
            Program.Run("down");
            Program.Run("up");
        }

        /// <summary>
        /// Null when no set is cached for the template and also when the set is empty.
        /// </summary>
        static Entity One(string template) {
            var set = G.ctx.entityman.GetCachedEntitiesByTemplateUnsafe(template);
            return set == null ? null : set.FirstOrDefault();
        }

        /// <summary>
        /// The first line of the screen dump whose text, with leading spaces dropped, starts with
        /// name, or null if there is none.
        /// </summary>
        static string Line(string name) {
            return Program.Screen().Split('\n').FirstOrDefault(l => l.TrimStart().StartsWith(name));
        }

        [Fact]
        public void MoneyAndLoanButtonsOpenTheirPopupsWhoseActionsChangeTheSession() {
            Start();
            try {
                int cash = Cash;
                Program.Run("click " + CLOCK + "LoanButton");
                Program.Run("click " + CARDS + "[1]/Accept Button\"");
                Program.Run("click " + CARDS + "[2]/Accept Button\"");
                // The two accepted loans add 350,000 between them.
                Assert.Equal(cash + 350000, Cash);
                Assert.Contains("Paying $-3,700 a day, 30 days left", Program.Screen());
                // A third loan is past the cap: its card is locked and its button takes no click.
                Assert.Contains("You can carry up to 2 loans at a time.", Line("Description"));
                Assert.Contains("Accept Button [button, disabled]", Program.Screen());
                // The click on the third card does nothing: cash is unchanged and no large loan is
                // active.
                Program.Run("click " + CARDS + "[3]/Accept Button\"");
                Assert.Equal(cash + 350000, Cash);
                Assert.Null(G.ctx.sim.economy.FindActiveLoan("loans.large"));

                // Repaying the small loan costs its thirty payments.
                Program.Run("click " + CARDS + "[1]/Accept Button\"");
                Program.Run("click \"Canvas/Ok Cancel Popup(Clone)/Panel/Ok Button\"");
                // Thirty payments of 3,700 come to 111,000, taken once the confirm popup's OK is
                // clicked.
                Assert.Equal(cash + 350000 - 111000, Cash);
                Program.Run("key Escape");

                Program.Run("click " + CLOCK + "MoneyText");
                // The loans appear as other income in the day's cashflow.
                Assert.Contains("Other income: $350,000", Program.Screen());
                Program.Run("click \"Canvas/Cashflow Today(Clone)/Panel/Rent Button\"");
                // The test expects this slider position to set the offices' rent multiplier to
                // 1.5, shown as 150%.
                Program.Run("set \"Canvas/Rent Dialog(Clone)/Panel/Sliders/Child0/Slider\" 0.75");
                Assert.Equal(1.5f, G.ctx.sim.economy.GetRentMultipliersUnsafe().Get(RentMultipliers.Type.Offices));
                Assert.Contains("Text Right \"150%\"", Program.Screen());
            } finally {
                End();
            }
        }

        [Fact]
        public void SelectingAUnitOrAPersonOpensItsInfoWhoseActionsChangeTheUnit() {
            Start();
            try {
                Program.Run("click Canvas/Ribbon(Clone)/Main Panel/Ribbon Button Group(Clone)[1]/menu.offices");
                Program.Run("click Canvas/Ribbon(Clone)/Subpanel/menu.space.office");
                Click(0.5f, -1);
                Program.Run("key Escape");
                Program.Run("click " + CLOCK + "SpeedButton3");
                // Runs at speed 3, 30 frames at a time and at most 100 times, until the office
                // space no longer needs building.
                for (int i = 0; i < 100 && One("space-office").components.placement.NeedsToBeBuilt(); i++) Program.Frames(30);
                Program.Run("click " + CLOCK + "SpeedButton2");
                // Clicking the built, empty space opens its ad dialog, and the first move-in
                // candidate becomes the office-small tenant.
                Click(0.5f, -1);
                Program.Run("click \"Canvas/Ad Dialog(Clone)/Scroll View/Contents/Ad Entry(Clone)\"");
                Program.Run("click \"Canvas/Move In Dialog(Clone)/Scroll View/Contents/Move In Entry(Clone)[1]\"");
                var office = One("office-small");

                Click(0.5f, -1);
                Assert.Same(office, G.ctx.hud.unitinfo.GetEntity());
                int rent = office.components.unit.GetRentContractualBase();
                // The leading spaces come from the line's nesting in the screen dump, so the match
                // is exact.
                Assert.Equal("        Rent \"Rent: $" + rent + " a day\"", Line("Rent \""));
                Program.Run("type \"" + UNIT + "NameAndInfo/Custom Name/Input Field\" Acme Widgets");
                Assert.Equal("Acme Widgets", office.data.unit.instance.name);
                // The multiplier is set directly rather than through the rent dialog; after one
                // frame the dialog shows the rent times 1.5, truncated to an int, so a base of 101
                // would read 151.
                G.ctx.sim.economy.GetRentMultipliersUnsafe().Set(RentMultipliers.Type.Offices, 1.5f);
                Program.Frames(1);
                Assert.Equal("        Rent \"Rent: $" + (int)(rent * 1.5f) + " a day\"", Line("Rent \""));

                // A worn unit is renovated by the maintenance crew, for a price a tile.
                Program.Run("click Canvas/Ribbon(Clone)/Main Panel/Ribbon Button Group(Clone)[1]/menu.services");
                // The second services entry is placed at (825, 337.5) on the ground floor, and
                // then the office is selected again.
                Program.Run("click \"Canvas/Services Dialog(Clone)/Scroll View/Contents/Services Dialog Entry(Clone)[2]\"");
                Click(-3.5f, 0);
                Click(0.5f, -1);
                // Half grime makes the unit worn, so the renovate button can act.
                office.components.unit.SetGrime(0.5f);
                Program.Frames(1);
                int before = Cash;
                Program.Run("click \"" + UNIT + "NameAndInfo/Repair Renovate/Renovate Button\"");
                // At 50 a tile, 4 × 50 = 200 is charged, and the renovation also exists as a
                // support task for this unit.
                Assert.Equal(before - 4 * 50, Cash);
                Assert.True(G.ctx.sim.support.DoesTaskExist(SupportTaskType.TaskRenovate, office.id));

                // Eviction asks first, pays its cost with a flyout over the unit and empties it.
                int cash = Cash;
                // The cost is read before the eviction removes the unit; it is added to cash as it
                // is, so it carries its own sign.
                Money cost = office.components.unit.GetEvictionCost();
                Program.Run("click \"" + UNIT + "Epilogue/Panel/Evict Button\"");
                Program.Run("click \"Canvas/Ok Cancel Popup(Clone)/Panel/Ok Button\"");
                Assert.Equal(cash + (int)cost, Cash);
                Assert.Null(One("office-small"));
                var flyouts = G.ctx.hud.flyouts.container;
                // Only the text between the flyout container and the mouse-overs is searched, so
                // the amount has to appear in a flyout and not elsewhere on screen.
                Assert.Contains("\"" + Loc.Money(cost) + "\"", Program.Screen().Split("Flyout Container")[1].Split("MouseOvers")[0]);
                // The newest flyout is the container's last child, and it must still be showing.
                Assert.True(flyouts.GetChild(flyouts.childCount - 1).gameObject.activeSelf);

                // A person: the pointer over one of the construction crew.
                var peep = G.ctx.entityman.GetCachedPeepEntitiesUnsafe().First(p => p.config.template == "peep-worker-construction");
                // The worker's world position is converted to screen pixels, and the click lands
                // 25 px off it on y.
                var pos = G.serv.camera.WorldToScreenPos(peep.data.placement.worldpos);
                Program.Run(string.Format(CultureInfo.InvariantCulture, "mouse {0} {1}", pos.x, pos.y + 25));
                Program.Run("down");
                Program.Run("up");
                Assert.Same(peep, G.ctx.hud.peepinfo.GetEntity());
                Assert.Contains("Works at Construction Office", Program.Screen());
            } finally {
                End();
            }
        }

        [Fact]
        public void AnUnpoweredUnitsInfoGivesItsReasonsInText() {
            // A fresh game places a restaurant at x 1185 on the ground floor, runs 3000 frames at
            // speed 3 for it to be built, moves a tenant in, runs 3000 more frames, then clicks
            // again at the same pointer to open its info.
            var run = HostRun.NewGame(new[] { "click Canvas/Ribbon(Clone)/Main Panel/Ribbon Button Group(Clone)[1]/menu.commercial",
                "click Canvas/Ribbon(Clone)/Subpanel/menu.space.restaurant", "mouse 1185 337.5", "down", "up", "key Escape",
                "click " + CLOCK + "SpeedButton3", "frames 3000", "click " + CLOCK + "SpeedButton1" }
                .Concat(HostRun.Tenant("1185")).Concat(new[] {
                "click " + CLOCK + "SpeedButton3", "frames 3000", "click " + CLOCK + "SpeedButton1", "down", "up", "frames 3", "screen" }).ToArray());
            // The doubled backslash matches a literal \n, the way the screen dump prints a line
            // break inside a text.
            Assert.Contains("No power line reaches it.\\nNo water pipe reaches it.", run.output);
            // The match ignores case: the host's error output must not mention an error or an
            // exception.
            Assert.DoesNotMatch("(?i)error|exception", run.errors);
        }

        [Fact]
        public void ATrashBinsInfoShowsHowFullItIs() {
            // The fourth services entry is placed at x 1072.5, the game runs 1500 frames at speed
            // 3, and then the bin is clicked at the same pointer.
            var run = HostRun.NewGame("click Canvas/Ribbon(Clone)/Main Panel/Ribbon Button Group(Clone)[1]/menu.services",
                "click \"Canvas/Services Dialog(Clone)/Scroll View/Contents/Services Dialog Entry(Clone)[4]\"",
                "mouse 1072.5 337.5", "down", "up", "key Escape", "click " + CLOCK + "SpeedButton3", "frames 1500", "down", "up", "screen");
            Assert.Contains("Other Text \"Trash: 0% full\\n\\nNo dumpster takes the trash from this bin.", run.output);
            Assert.DoesNotMatch("(?i)error|exception", run.errors);
        }

        [Fact]
        public void ThePersonPanelClosesByItsButtonAndByEscape() {
            // The construction crew stands at (825, 160) once it has walked to the restaurant's site.
            string[] open = { "mouse 825 160", "down", "up", "screen" };
            // The panel is opened twice, closed once by its button and once by Escape, with a
            // screen dump after each step.
            var run = HostRun.NewGame(new[] { "click Canvas/Ribbon(Clone)/Main Panel/Ribbon Button Group(Clone)[1]/menu.commercial",
                "click Canvas/Ribbon(Clone)/Subpanel/menu.space.restaurant", "mouse 1185 337.5", "down", "up", "key Escape", "frames 1500" }
                .Concat(open).Concat(new[] { "click Canvas/PeepInfo(Clone)/Close Button", "screen" })
                .Concat(open).Concat(new[] { "key Escape", "screen" }).ToArray());
            // The dumps are split at each top-level Canvas line; the four checks follow the panel
            // open, closed by its button, open again and closed by Escape.
            var screens = run.output.Split("\nCanvas\n");
            Assert.Contains("Contents \"Works at Construction Office\"", screens[0]);
            Assert.DoesNotContain("PeepInfo", screens[1]);
            Assert.Contains("PeepInfo", screens[2]);
            Assert.DoesNotContain("PeepInfo", screens[3]);
            Assert.DoesNotContain("Exception", run.errors);
        }

        [Fact]
        public void ConsultantsAndGoldenAgesOpenFromTheirCurrenciesAndChangeTheSession() {
            Start();
            try {
                const string COLUMN = "\"Canvas/Consultant Popup(Clone)/Panel/Columns/Consultant Column(Clone)[2]";
                // The favors clock text opens the consultant popup, and its second column places
                // the liaison office at (825, 337.5).
                Program.Run("click " + CLOCK + "RatingsTextFavors");
                Assert.Contains("Separator \"Place the liaison's office\"", Program.Screen());
                Program.Run("click " + COLUMN + "\"");
                Click(-3.5f, 0);
                Assert.NotNull(One("consultant-liaison"));

                // The office's selection opens the popup again, its upgrades now for sale.
                var player = G.ctx.sim.player;
                player.IncrementTokens(TokenType.Favors, 10);
                player.IncrementTokens(TokenType.Buzz, 20);
                // With the tokens now in hand, selecting the office opens the popup again with its
                // upgrades for sale.
                Click(-3.5f, 0);
                int cash = Cash;
                Program.Run("click " + COLUMN + "/Buttons/Child0\"");
                Assert.True(G.ctx.sim.consultants.IsUpgradeActive("cons-b-2"));
                // The first upgrade costs 50,000 cash and all 10 favors, which leaves the second
                // one unaffordable and disabled.
                Assert.Equal(cash - 50000, Cash);
                Assert.Equal(0, player.GetTokens(TokenType.Favors));
                Assert.Contains("Child1 [button, disabled]", Program.Screen());
                Program.Run("key Escape");
                Program.Run("click \"Canvas/Layers(Clone)/Lot Button\"");
                // After the upgrade, the lot display reads 60 floors.
                Assert.Contains("60 floors", Line("Numbers Right"));

                Program.Run("click " + CLOCK + "RatingsTextBuzz");
                Assert.Contains("You have 20 buzz.", Line("Description"));
                // The first age button enters ga-sale and spends all 20 buzz, after which the buzz
                // clock text shows the age's timer.
                Program.Run("click \"Canvas/Popup(Clone)/Panel/Rows/Row(Clone)/Button(Clone)[1]\"");
                Assert.Equal("ga-sale", G.ctx.sim.goldenage.GetActiveAgeIdOrNull());
                Assert.Equal(0, player.GetTokens(TokenType.Buzz));
                Assert.Contains("Golden age: 72:00", Line("RatingsTextBuzz"));
            } finally {
                End();
            }
        }
    }
}
