/*
 * Quests and goals: a new game starts the starter quests, paying their start cash and registering
 * their goals; once every goal is met the quest pays its end cash and is done. Goals compare their
 * count with the target by their comparison, and a reached goal stays completed.
 */
using System.Collections.Generic;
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
                try { G.ctx.Release(); } catch (System.Exception) { }
                if (LoadingPopup.showing) LoadingPopup.HideAndDestroy();
            }
            G.serv.screens.Pop();
            TestGame.Frames(2, 1f / 30);
        }
    }

    public class QuestTests
    {
        static int Cash => G.ctx.sim.player.cash;

        [Fact]
        public void StarterQuestPaysAtStartAndAtTheEndOnceItsGoalsAreMet() {
            var global = G.serv.globals.settings;
            var saved = global.quests;
            int start = global.newgame.startup[0].startingMoney;
            var goal = new GoalHaveCash { id = "g.cash", target = start + 100000 };
            global.quests = new QuestSettings { items = new List<QuestDefinition> {
                new QuestDefinition { id = "q", starter = true, startcash = 1000, endcash = 5000, goals = { goal } },
            } };
            try {
                TestSession.Start();
                var quests = G.ctx.quest;
                Assert.True(quests.IsQuestActive("q"));
                Assert.Equal(start + 1000, Cash);
                Assert.False(G.ctx.goal.FindGoalOrNull("g.cash").state.completed);

                G.ctx.sim.player.DoAdd(99000, Reason.OtherOneTimeRevenue);
                TestGame.Frames(3, 1f / 30);
                Assert.True(quests.IsQuestCompleted("q"));
                Assert.False(quests.IsQuestActive("q"));
                Assert.Null(G.ctx.goal.FindGoalOrNull("g.cash"));
                Assert.Equal(start + 105000, Cash);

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
                BaseGoal Register(string id, GoalComparison cmp, int target) =>
                    tracker.CloneAndRegisterGoal(new GoalHaveCash { id = id, comparison = cmp, target = target });

                var atleast = Register("atleast", GoalComparison.AtLeast, cash);
                var morethan = Register("morethan", GoalComparison.MoreThan, cash);
                var atmost = Register("atmost", GoalComparison.AtMost, cash);
                var lessthan = Register("lessthan", GoalComparison.LessThan, cash);
                Assert.Equal(new[] { true, false, true, false },
                    new[] { atleast.state.completed, morethan.state.completed, atmost.state.completed, lessthan.state.completed });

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
