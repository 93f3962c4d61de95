/*
 * Sorting the assistant's report by a column, as a click on its header does: rows order by the
 * column's value, ascending first and flipped by a second click on the same column, equal values
 * keeping their order; a new column starts ascending, and a column past the last is ignored.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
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
        const string BODY = "Canvas/Report Dialog(Clone)/Panel/Printout/ScrollView/Content/Text";

        static string[] Rows() =>
            GameObject.Find(BODY).GetComponent<TextMeshProUGUI>().text.Split('\n', StringSplitOptions.RemoveEmptyEntries);

        // Row names carry no digits; the numbers are the revenue, expense and other columns.
        static int Value(string row, int column) =>
            int.Parse(Regex.Matches(row, @"-?\d[\d,]*")[column - 1].Value.Replace(",", ""));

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

                report.SortCurrentReport(3);
                Assert.Equal(shown.OrderBy(r => Value(r, 3)), Rows());
                report.SortCurrentReport(3);
                Assert.Equal(shown.OrderByDescending(r => Value(r, 3)), Rows());
                var byExpense = Rows().OrderBy(r => Value(r, 2)).ToArray();
                report.SortCurrentReport(2);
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
