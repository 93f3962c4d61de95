/*
 * The tower report on a living tower: the HUD's residents and visitors open it on their reports,
 * and each of its buttons shows its report of the running session. Clicking a column's header
 * sorts the report by it: rows order by the column's value, ascending first and
 * flipped by a second click on the same column, equal values keeping their order; a new column
 * starts ascending, and a column past the last is ignored. Through the host: tenants' calls for
 * their services, answered or missed, in the Services report and the tenant's info, and a
 * decoration in its info, the Art report and the Visitors report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Game.Session.Board;
using Game.Session.Sim;
using Game.UI.Session.Ada;
using TMPro;
using UnityEngine;
using Xunit;
using G = Game.Game;

namespace Game.Tests
{
    public class ReportDataModelTests
    {
        const string DIALOG = "Canvas/Report Dialog(Clone)/Panel/";
        const string BODY = "Printout/ScrollView/Content/Text";

        static string Text(string path) => GameObject.Find(DIALOG + path).GetComponent<TextMeshProUGUI>().text;

        static string[] Rows() => Text(BODY).Split('\n', StringSplitOptions.RemoveEmptyEntries);

        // Row names carry no digits; the numbers are the columns after the first.
        static int Value(string row, int column) =>
            int.Parse(Regex.Matches(row, @"-?\d[\d,]*")[column - 1].Value.Replace(",", ""));

        /// <summary>Points at the column's header link and clicks the header, as a player does:
        /// the host lays the header out a character half the font size wide from its top left.</summary>
        static void ClickColumn(int column) {
            var header = GameObject.Find(DIALOG + "Printout/Header Text").GetComponent<TextMeshProUGUI>();
            var rt = (RectTransform)header.transform;
            float x = rt.position.x + rt.rect.xMin + header.fontSize * .5f * (header.textInfo.linkInfo[column].linkTextfirstCharacterIndex + .5f);
            Program.Run(FormattableString.Invariant($"mouse {x} {rt.position.y + rt.rect.yMax - header.fontSize * .6f}"));
            Program.Run("click \"" + DIALOG + "Printout/Header Text\"");
        }

        [Fact]
        public void TheHudOpensTheReportAndEachButtonShowsTheSession() {
            TestSession.Start();
            try {
                for (int x = 8; x < 14; x++) G.ctx.board.grid.AddFloor(new GridPos(x, -1), true);
                foreach (var (template, x, floor) in new[] {
                    ("closet-watermeter-l1", 0, -1), ("closet-gasmeter-l1", 2, -1), ("closet-cablemeter-l1", 4, -1),
                    ("closet-phonemeter-l1", 12, -1), ("closet-plumbing", 6, 0), ("support-maintenance", 8, -1),
                    ("office-small", -5, 0), ("restaurant-fastfood", -1, 0), ("apartment-studio", 3, 0) }) {
                    SimulationTests.Place(template, x, floor);
                }
                foreach (var type in new[] { RangeType.UtilPower, RangeType.UtilWater, RangeType.UtilGas, RangeType.UtilCable }) {
                    for (int x = 6; x >= -5; x--) G.ctx.sim.infra.DoPlacePipe(type, new GridPos(x, 0));
                }
                // A day and a half: yesterday's visitors and today's rents.
                TestGame.Frames(36 * 60, 1f);

                Program.Run("click Canvas/Clock(Clone)/TextVisitors");
                string visitors = Text("Printout/Title");
                Program.Run("click \"" + DIALOG + "Selections/Close Button\"");
                Program.Run("click Canvas/Clock(Clone)/TextResidents");
                Assert.True(AdaReport.IsShowing);
                string residents = Text("Printout/Title");

                // A report that throws leaves the previous one showing.
                var titles = new List<string>();
                var bodies = new List<string[]>();
                for (int i = 1; i <= 12; i++) {
                    Program.Run("click \"" + DIALOG + "Selections/Reports/Button Entry(Clone)[" + i + "]/Button\"");
                    titles.Add(Text("Printout/Title"));
                    bodies.Add(Rows());
                }
                Assert.Equal(12, titles.Distinct().Count());
                Assert.Equal(titles[7], residents);
                Assert.Equal(titles[8], visitors);
                // The tenant overview counts one office, restaurant and apartment, and the
                // population the office's two clerks.
                Assert.Equal(new[] { 1, 1, 0, 1 }, bodies[2].Take(4).Select(r => Value(r, 1)));
                Assert.Equal(2, Value(bodies[7][1], 1));
            } finally {
                while (G.serv.dialogs.TopPopupUnsafe != null) G.serv.dialogs.RemoveTopPopup();
                TestSession.End();
            }
        }

        const string RIBBON = "click Canvas/Ribbon(Clone)/Main Panel/Ribbon Button Group(Clone)[1]/";
        const string REPORT = "click \"" + DIALOG + "Selections/Reports/Button Entry(Clone)[";

        [Fact]
        public void TenantsCallTheirServicesWhoseProvidersAnswerAndAMissedCallShowsInTheTenantsInfo() {
            // An office with the courier's office beside it, and an apartment with no handyman.
            var run = HostRun.NewGame(new[] { RIBBON + "menu.offices", "click Canvas/Ribbon(Clone)/Subpanel/menu.space.office", "mouse 1005 337.5", "down", "up",
                "click Canvas/Ribbon(Clone)/Subpanel/menu.services.office",
                "click \"Canvas/Services Dialog(Clone)/Scroll View/Contents/Services Dialog Entry(Clone)[1]\"", "mouse 1140 337.5", "down", "up",
                RIBBON + "menu.residential", "click Canvas/Ribbon(Clone)/Subpanel/menu.space.apartment", "mouse 825 337.5", "down", "up",
                "key Escape", "click Canvas/Clock(Clone)/SpeedButton3", "frames 3000", "click Canvas/Clock(Clone)/SpeedButton1" }
                .Concat(HostRun.Tenant("1005")).Concat(HostRun.Tenant("825")).Concat(new[] { "click Canvas/Clock(Clone)/SpeedButton3", "frames 20000",
                "click Canvas/Clock(Clone)/SpeedButton1", "click Canvas/Ribbon(Clone)/Main Panel/Ribbon Button Group(Clone)[2]/menu.ada",
                REPORT + "6]/Button\"", "screen", "click \"" + DIALOG + "Selections/Close Button\"", "mouse 825 337.5", "down", "up", "screen" }).ToArray());
            var screens = run.output.Split("\nCanvas\n");
            var courier = Regex.Match(screens[0], @"Courier Office +1 +(\d+) +(\d+) +0 ");
            Assert.True(courier.Success && int.Parse(courier.Groups[1].Value) > 0);
            Assert.Equal(courier.Groups[1].Value, courier.Groups[2].Value);
            Assert.Matches(@"Handyman +0 +[1-9]\d* +0 +[1-9]\d* +Needed", screens[0]);
            Assert.Contains("No handyman came.", screens[1]);
        }

        [Fact]
        public void ADecorationShowsItsInfoAndIsListedInTheArtAndVisitorsReports() {
            var run = HostRun.NewGame(RIBBON + "menu.decor", "click Canvas/Ribbon(Clone)/Subpanel/menu.deco.plant", "mouse 1230 337.5", "down", "up", "key Escape",
                "click Canvas/Clock(Clone)/SpeedButton3", "frames 20000", "click Canvas/Clock(Clone)/SpeedButton1", "down", "up", "screen", "key Escape",
                "click Canvas/Ribbon(Clone)/Main Panel/Ribbon Button Group(Clone)[2]/menu.ada", REPORT + "10]/Button\"", "screen", REPORT + "9]/Button\"", "screen");
            var screens = run.output.Split("\nCanvas\n");
            Assert.Contains("Config Name \"Potted Plant\"", screens[0]);
            var art = Regex.Match(screens[1], @"Potted Plant +0 +0\.0 +\$-10 +(\d+)\\n");
            Assert.True(art.Success && int.Parse(art.Groups[1].Value) > 0);
            Assert.Matches(@"\\nArt +\d+ +" + art.Groups[1].Value + @"\\n", screens[2]);
        }

        [Fact]
        public void ClickingAColumnSortsTheRowsByItAndAgainFlipsThem() {
            TestSession.Start();
            AdaReport report = null;
            try {
                var player = G.ctx.sim.player;
                player.DoAdd(-300, Reason.BuildCost);
                player.DoAdd(-200, Reason.Renovations);
                player.DoAdd(100, Reason.OtherOneTimeRevenue);
                player.DoAdd(-70, Reason.LoanPayments);
                player.DoAdd(-50, Reason.Utilities);
                AdaReport.Show(AdaReport.Type.BudgetDetails);
                report = (AdaReport)G.serv.dialogs.TopPopupUnsafe;
                var shown = Rows();
                Assert.Contains(shown, r => Value(r, 3) == -300);

                ClickColumn(3);
                Assert.Equal(shown.OrderBy(r => Value(r, 3)), Rows());
                ClickColumn(3);
                Assert.Equal(shown.OrderByDescending(r => Value(r, 3)), Rows());
                var byExpense = Rows().OrderBy(r => Value(r, 2)).ToArray();
                ClickColumn(2);
                Assert.Equal(byExpense, Rows());
                report.SortCurrentReport(4);
                Assert.Equal(byExpense, Rows());
            } finally {
                if (report != null) {
                    G.serv.dialogs.RemovePopup(report);
                }
                TestSession.End();
            }
        }
    }
}
