/*
 * Quests, goals, medals and achievements: a new game starts the starter quests, paying their start
 * cash and registering their goals; once every goal is met the quest pays its end cash and is done.
 * The contracts a free game offers are signed from the HUD when their requirements are met, show
 * their goals in a ticker and pay their rewards and grants. A scenario from the menu wins each
 * medal once all its goals are reached, and the menu shows the medals won. Goals compare their
 * count with the target by their comparison, and a reached goal stays completed. Achievements
 * reached are set with the store.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Screens;
using Game.Services.Settings;
using Game.Session;
using Game.Session.Quests;
using Game.Session.Sim;
using Game.UI.Popups;
using Xunit;
using G = Game.Game;

namespace Game.Tests
{
    /// <summary>A new game, started as the new-game popup starts one; End pops it.</summary>
    static class TestSession
    {
        /// <summary>
        /// Builds the scenario from the first starting condition and the first board of the
        /// new-game settings, then polls up to 300 frames of 1/30 s for an initialized context; the
        /// assertion makes a load that never finishes fail here.
        /// </summary>
        public static void Start() {
            TestGame.Start();
            var newgame = G.serv.globals.settings.newgame;
            G.serv.screens.Push(new GSStartSession(ScenarioConfig.MakeForNewGame("Test", newgame.startup[0], newgame.boards[0].def, 1)));
            for (int i = 0; i < 300 && !(G.ctx != null && G.ctx.Initialized); i++) TestGame.Frames(1, 1f / 30);
            Assert.True(G.ctx.Initialized);
        }

        public static void End() {
            // A start that failed part way (missing data) is torn down as a failed load is, as far
            // as its half-made managers let it.
            if (LoadingPopup.showing) {
                // A half-built context may throw while it is released, so exceptions are
                // swallowed; the loading popup is hidden only if it is still up afterwards.
                try { G.ctx.Release(); } catch (System.Exception) { }
                if (LoadingPopup.showing) LoadingPopup.HideAndDestroy();
            }
            // Popping the session screen returns to the menu, and two frames let it settle.
            G.serv.screens.Pop();
            TestGame.Frames(2, 1f / 30);
        }
    }

    public class QuestTests
    {
        /// <summary>
        /// A bracketed number picks one among sibling objects of the same name.
        /// </summary>
        const string FLOORS = "click Canvas/Ribbon(Clone)/Main Panel/Ribbon Button Group(Clone)[1]/menu.floors";
        const string CONTRACTS = "click Canvas/Ribbon(Clone)/Main Panel/Ribbon Button Group(Clone)[2]/menu.contracts";
        const string OFFERED = "Canvas/Quest Dialog(Clone)/Panel/Scroll View Right/Contents/Entry Quest(Clone)";
        const string SCENARIOS = "Canvas/Scenario Popup(Clone)/Panel/";
        const string MEDALS = "click Canvas/Medals Popup(Clone)/Panel/Close Button";

        /// <summary>
        /// Reads the cash of the current session's player; it needs a started session.
        /// </summary>
        static int Cash => G.ctx.sim.player.cash;

        /// <summary>
        /// The result is true only when the store call succeeds and reports the achievement as
        /// achieved.
        /// </summary>
        static bool Achieved(string name) {
            bool achieved;
            return Steamworks.SteamUserStats.GetAchievement(name, out achieved) && achieved;
        }

        [Fact]
        public void AnOfferedContractIsSignedWhenItsRequirementsAreMetAndPaysItsRewards() {
            TestSession.Start();
            try {
                Program.Run(CONTRACTS);
                var offered = Program.Screen();
                Assert.Contains("Name \"Growing Up\"\n            Status \"Reward: $25,000\"", offered);
                Assert.Contains("Name \"Open for Business\"\n            Status \"Reward: $45,000 (not yet available)\"", offered);
                // The second offer's requirement is not met yet, so accepting it must not start
                // its quest.
                Program.Run("click \"" + OFFERED + "[2]/Accept Button\"");
                Assert.False(G.ctx.quest.IsQuestActive("quest.offices"));

                Program.Run("click \"" + OFFERED + "[1]/Accept Button\"");
                Assert.True(G.ctx.quest.IsQuestActive("quest.floors"));
                // Once signed, the contract's goals show in the ticker, starting at 0/2 floors.
                Assert.Contains("Title \"Growing Up\"\n      Text \"Floors above ground: 0/2\\n\"", Program.Screen());
                Program.Run("click Canvas/Quest Dialog(Clone)/Panel/Close Button");

                // Cash is taken before building so the cost and the reward can be checked: with
                // 500,000 here, 500,000 - 8 * 500 + 25,000 = 521,000 is expected.
                int cash = Cash;
                Program.Run(FLOORS);
                // Two drags that differ only in their first argument, as in the medal test, build
                // the floors the goal counts.
                TestGame.Drag(1, 0, 1, 2, 3);
                TestGame.Drag(2, 0, 1, 2, 3);
                TestGame.Frames(30, 1f / 30);
                Assert.True(G.ctx.quest.IsQuestCompleted("quest.floors"));
                Assert.Equal(cash - 8 * 500 + 25000, Cash);
                Assert.Equal(2, G.ctx.sim.player.GetTokens(TokenType.Favors));
                // A completed quest's ticker entry is removed.
                Assert.DoesNotContain("Ticker Entry Quest", Program.Screen());
                Assert.True(Achieved("ACH_CONTRACT_FIRST"));

                // Its completion meets the next contract's requirement; signing it pays its start cash.
                Program.Run("key Escape");
                Program.Run(CONTRACTS);
                Program.Run("click \"" + OFFERED + "[1]/Accept Button\"");
                Assert.True(G.ctx.quest.IsQuestActive("quest.offices"));
                // Signing the offices contract adds its 5,000 start cash to the earlier total.
                Assert.Equal(cash - 8 * 500 + 25000 + 5000, Cash);
            } finally {
                TestSession.End();
            }
        }

        [Fact]
        public void AScenarioFromTheMenuWinsEachMedalOnceAllItsGoalsAreReached() {
            TestGame.Start();
            // Medals are recorded outside the session, so they are cleared to make the locked
            // entry and the final medal list start from nothing.
            G.serv.scenarios.ClearAllGlobalMedalAchieved();
            Program.Run("click Canvas/Main Menu(Clone)/Menu Panel/Buttons/Scenarios");
            // The second scenario is locked until a medal is won in First Steps, so its Start
            // button is disabled.
            Program.Run("click \"" + SCENARIOS + "Body/Container/Scenario Entry(Clone)[2]\"");
            Assert.Contains("[!] Win a medal in First Steps", Program.Screen());
            Assert.Contains("Start Button [button, disabled]", Program.Screen());
            Program.Run("click \"" + SCENARIOS + "Body/Container/Scenario Entry(Clone)[1]\"");
            Program.Run("click " + SCENARIOS + "Start Button");
            // The same wait as TestSession.Start, but without its assertion.
            for (int i = 0; i < 300 && !(G.ctx != null && G.ctx.Initialized); i++) TestGame.Frames(1, 1f / 30);
            try {
                TestGame.Frames(30, 1f / 30);
                Assert.Contains("Description \"Build two floors above ground.\\nFloors above ground: 0/2\\n\"", Program.Screen());
                // A medals popup shows at start and after each medal is won, and is closed each
                // time so later clicks reach the ribbon.
                Program.Run(MEDALS);

                Program.Run(FLOORS);
                TestGame.Drag(1, 0, 1, 2, 3);
                TestGame.Drag(2, 0, 1, 2, 3);
                TestGame.Frames(3, 1f / 30);
                Assert.True(G.ctx.medals.IsMedalCompletedInScenario("first-steps.bronze"));
                Assert.Contains("Title \"You won the Bronze medal!\"", Program.Screen());
                Program.Run(MEDALS);

                // Gold needs four floors and $600,000: the cash alone doesn't win it.
                G.ctx.sim.player.DoAdd(200000, Reason.OtherOneTimeRevenue);
                TestGame.Frames(3, 1f / 30);
                Assert.False(G.ctx.medals.IsMedalCompletedInScenario("first-steps.gold"));
                TestGame.Drag(3, 0, 1, 2, 3);
                TestGame.Drag(4, 0, 1, 2, 3);
                TestGame.Frames(3, 1f / 30);
                Assert.True(G.ctx.medals.IsMedalCompletedInScenario("first-steps.gold"));
                // Silver is still unwon although gold is, and the menu later lists it with [!].
                Assert.False(G.ctx.medals.IsMedalCompletedInScenario("first-steps.silver"));
                Assert.True(Achieved("ACH_FLOORS_3"));
            } finally {
                // The session ends before the menu's medal list is checked, so that check runs on
                // the menu.
                TestSession.End();
            }

            Program.Run("click Canvas/Main Menu(Clone)/Menu Panel/Buttons/Scenarios");
            // The "\\n" matches the backslash-n escape as it is printed inside the quoted
            // description.
            Assert.Contains("[x] Bronze medal\\n[!] Silver medal\\n[x] Gold medal", Program.Screen());
            Program.Run("click \"" + SCENARIOS + "Body/Container/Scenario Entry(Clone)[2]\"");
            Assert.Contains("[x] Win a medal in First Steps", Program.Screen());
            Program.Run("click " + SCENARIOS + "Close Button");
        }

        [Fact]
        public void AGoldMedalARepaidLoanAndWallpaperSetTheirStoreAchievements() {
            // Four mouse strokes, one per floor, from x 982 to x 1027 at y = 337 + 135 * f, which
            // gives 472, 607, 742 and 877 for floors 1 to 4.
            var floors = Enumerable.Range(1, 4).SelectMany(f => new[] { "mouse 982 " + (337 + 135 * f), "down", "mouse 1027 " + (337 + 135 * f), "up" });
            // The accept button of the third loan card, used both times the loan dialog is opened.
            const string LOAN = "click \"Canvas/Loans Dialog(Clone)/Panel/Scroll View/Contents/Loan Card(Clone)[3]/Accept Button\"";
            var run = new HostRun().Run(new[] { "frames 10", "click Canvas/Main Menu(Clone)/Menu Panel/Buttons/Scenarios",
                "click " + SCENARIOS + "Start Button", "frames 30", MEDALS, "click Canvas/Clock(Clone)/LoanButton", LOAN, "key Escape", FLOORS }
                .Concat(floors).Concat(new[] { "down 1", "up 1", "frames 60", MEDALS, "click Canvas/Clock(Clone)/LoanButton", LOAN,
                "click \"Canvas/Ok Cancel Popup(Clone)/Panel/Ok Button\"", "key Escape",
                "click Canvas/Ribbon(Clone)/Main Panel/Ribbon Button Group(Clone)[1]/menu.decor",
                "click Canvas/Ribbon(Clone)/Subpanel/menu.wallpaper.stripes", "mouse 802 337", "down", "up", "frames 5", "quit" }).ToArray());
            foreach (var name in new[] { "ACH_MEDAL_GOLD", "ACH_LOAN_REPAID", "ACH_WALLPAPER" }) {
                // The host's error output logs each achievement that is set with the store, and
                // each of the three must appear.
                Assert.Contains("Store: achievement " + name + " set", run.errors);
            }
            Assert.DoesNotContain("Missing achievement", run.errors);
        }

        [Fact]
        public void StarterQuestPaysAtStartAndAtTheEndOnceItsGoalsAreMet() {
            // The global quest settings are swapped for one starter quest and put back in the
            // finally block after the session ends.
            var global = G.serv.globals.settings;
            var saved = global.quests;
            int start = global.newgame.startup[0].startingMoney;
            // The target is 100,000 above the starting money: the 1,000 start cash plus the 99,000
            // added below reach it exactly, so it is met at equality.
            var goal = new GoalHaveCash { id = "g.cash", target = start + 100000 };
            global.quests = new QuestSettings { items = new List<QuestDefinition> {
                new QuestDefinition { id = "q", starter = true, startcash = 1000, endcash = 5000, goals = { goal } },
            } };
            try {
                TestSession.Start();
                var quests = G.ctx.quest;
                Assert.True(quests.IsQuestActive("q"));
                // The start cash is paid as soon as the session starts.
                Assert.Equal(start + 1000, Cash);
                Assert.False(G.ctx.goal.FindGoalOrNull("g.cash").state.completed);

                G.ctx.sim.player.DoAdd(99000, Reason.OtherOneTimeRevenue);
                TestGame.Frames(3, 1f / 30);
                Assert.True(quests.IsQuestCompleted("q"));
                Assert.False(quests.IsQuestActive("q"));
                // Once the quest completes, its goal is no longer registered.
                Assert.Null(G.ctx.goal.FindGoalOrNull("g.cash"));
                // The 5,000 end cash on top of start + 100,000 gives start + 105,000.
                Assert.Equal(start + 105000, Cash);

                // Starting the completed quest again pays nothing; cash stays the same.
                quests.StartQuest("q");
                Assert.Equal(start + 105000, Cash);
            } finally {
                TestSession.End();
                global.quests = saved;
            }
        }

        [Fact]
        public void GoalsCompareByTheirKindAndStayCompletedOnceReached() {
            TestSession.Start();
            try {
                int cash = Cash;
                var tracker = G.ctx.goal;
                // Registers a clone of a cash goal and returns the clone the tracker keeps, which
                // is the one whose state changes.
                BaseGoal Register(string id, GoalComparison cmp, int target) =>
                    tracker.CloneAndRegisterGoal(new GoalHaveCash { id = id, comparison = cmp, target = target });

                var atleast = Register("atleast", GoalComparison.AtLeast, cash);
                var morethan = Register("morethan", GoalComparison.MoreThan, cash);
                var atmost = Register("atmost", GoalComparison.AtMost, cash);
                var lessthan = Register("lessthan", GoalComparison.LessThan, cash);
                // With the target equal to the current cash, only the comparisons that allow
                // equality (AtLeast, AtMost) are met.
                Assert.Equal(new[] { true, false, true, false },
                    new[] { atleast.state.completed, morethan.state.completed, atmost.state.completed, lessthan.state.completed });

                // The goals update as soon as cash changes, without a frame: LessThan is now met,
                // and AtLeast stays completed even though cash is 10 below its target.
                G.ctx.sim.player.DoAdd(-10, Reason.OtherOneTimeRevenue);
                Assert.Equal(cash - 10, atleast.state.current);
                Assert.True(atleast.state.completed);
                Assert.True(lessthan.state.completed);
            } finally {
                TestSession.End();
            }
        }
    }
}
