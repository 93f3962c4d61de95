/*
 * Golden ages: the first costs firstcost and each later one the last base price times
 * costmultiplier, times the option's own multiplier; one runs at a time, its modifiers apply while
 * it runs, and it ends once lengthindays have passed.
 */
using System;
using System.Collections.Generic;
using Game.Services.Settings;
using Game.Session;
using Game.Session.Sim;
using Game.Systems.Events;
using Game.Systems.Values;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// xUnit builds a fresh instance for each test, so the constructor's setup and Dispose's
    /// restore bracket every test on its own.
    /// </summary>
    public class GoldenAgeManagerTests : IDisposable
    {
        readonly GoldenAgeSettings _saved;
        /// <summary>
        /// A field initializer runs before the constructor body, so this is Game.ctx from before
        /// TestGame.Start and before the hand-built context replaces it; Dispose puts it back.
        /// </summary>
        readonly SessionContext _savedCtx = Game.ctx;
        readonly SessionContext _ctx;
        readonly SimManager _sim = new SimManager();
        /// <summary>
        /// _plain sets no cost multiplier of its own, and the test expects it to cost the base
        /// price; _double's multiplier of 2 doubles the base.
        /// </summary>
        readonly GoldenAgeOption _plain = new GoldenAgeOption { id = "plain" };
        readonly GoldenAgeOption _double = new GoldenAgeOption { id = "double", costmultiplier = Value(2) };

        static GameStateModifierConfig Value(float v) { return new GameStateModifierConfig { value = v }; }

        public GoldenAgeManagerTests() {
            TestGame.Start();
            _saved = Game.serv.globals.settings.currencies.buzz;
            Game.serv.globals.settings.currencies.buzz = new GoldenAgeSettings {
                firstcost = Value(100), costmultiplier = Value(1.5f), lengthindays = Value(2),
                options = new List<GoldenAgeOptionList> { new GoldenAgeOptionList { locname = "ages", list = new List<GoldenAgeOption> { _plain, _double } } },
            };
            // The session is made by hand and holds only a clock, an event bus, a player, the
            // golden-age manager and a bare business manager; Game.ctx points at it before the sim
            // managers are initialized.
            _ctx = new SessionContext { scenario = new ScenarioConfig { startup = new StartupSettings() } };
            (_ctx.clock = new GameClock()).Initialize(_ctx);
            (_ctx.events = new EventBus()).Initialize(_ctx);
            Game.ctx = _ctx;
            _ctx.sim = _sim;
            _sim.biz = new BusinessManager { BeforeDailyRevUpdate = new MideTra.Util.Listeners() };
            (_sim.player = new Player()).Initialize(_sim);
            (_sim.goldenage = new GoldenAgeManager()).Initialize(_sim);
        }

        public void Dispose() {
            Game.serv.globals.settings.currencies.buzz = _saved;
            Game.ctx = _savedCtx;
        }

        /// <summary>
        /// Moves engine time by that many calendar days, then updates the clock and then the
        /// golden-age manager, so an age's end is checked against the updated clock.
        /// </summary>
        void Days(float days) {
            EngineHost.RunFrame(days * GameClock.SIM_SECONDS_PER_CALENDAR_DAY);
            _ctx.clock.Update();
            _sim.goldenage.DoMinuteUpdate();
        }

        [Fact]
        public void CostRisesByTheMultiplierAndOnlyOneAgeRunsAtATime() {
            var ages = _sim.goldenage;
            Assert.Equal(GoldenAgeStatus.None, ages.GetStatus());
            // No age has run yet: plain costs firstcost, 100, and double costs 100 × 2 = 200.
            Assert.Equal(new[] { 100, 200 }, new[] { ages.GetAgeCost(_plain), ages.GetAgeCost(_double) });

            _sim.player.IncrementTokens(TokenType.Buzz, 1000);
            Assert.Equal(GoldenAgeStatus.Available, ages.GetStatus());
            // Double is paid for, 1000 − 200 = 800; the plain start while double runs changes
            // nothing.
            ages.StartGoldenAge(_double);
            ages.StartGoldenAge(_plain);
            Assert.Equal(GoldenAgeStatus.Active, ages.GetStatus());
            Assert.Equal("double", ages.GetActiveAgeIdOrNull());
            Assert.Equal(800, _sim.player.GetTokens(TokenType.Buzz));

            Days(2.1f);
            // The next base is the last base price times costmultiplier, 100 × 1.5 = 150; double
            // costs 150 × 2 = 300.
            Assert.Equal(new[] { 150, 300 }, new[] { ages.GetAgeCost(_plain), ages.GetAgeCost(_double) });
            // 800 − 150 = 650, and it counts as plain's first activation because the earlier plain
            // start was refused.
            ages.StartGoldenAge(_plain);
            Assert.Equal(650, _sim.player.GetTokens(TokenType.Buzz));
            Assert.Equal(1, ages.GetTotalActivations("plain"));
        }

        [Fact]
        public void AnAgeAppliesItsModifiersUntilItsLengthHasPassed() {
            var ages = _sim.goldenage;
            int changes = 0;
            _ctx.events.AddListener(GameEventType.GoldenAgeChanged, e => changes++);
            // A rent of 10 with a modifier tied to the plain age, which triples it while that age
            // runs.
            var rent = new GameStateModifierConfig { value = 10, mods = new List<IGameStateModifier> { new GoldenAgeModifier { id = "plain", multiplier = 3 } } };
            // Exactly the first cost of 100.
            _sim.player.IncrementTokens(TokenType.Buzz, 100);
            ages.StartGoldenAge(_plain);
            Assert.Equal(30f, rent.Evaluate());

            // 1.9 of the 2 days have passed, which leaves 0.1 day in sim seconds; the comparison
            // is to one decimal place.
            Days(1.9f);
            Assert.Equal("plain", ages.GetActiveAgeIdOrNull());
            Assert.Equal(0.1f * GameClock.SIM_SECONDS_PER_CALENDAR_DAY, ages.SimSecondsLeftUntilEndOfAge(), 1);
            Days(0.2f);
            Assert.Null(ages.GetActiveAgeIdOrNull());
            Assert.Equal(10f, rent.Evaluate());
            // Listeners run only when the bus updates; the two changes are the age's start and its
            // end.
            _ctx.events.Update();
            Assert.Equal(2, changes);
        }
    }
}
