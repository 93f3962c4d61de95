/*
 * Consultant upgrades: the first costs firstcost favors and each later one the last price times
 * costmultiplier, rounded up; an upgrade needs its requirements, the favors and its cash, is paid
 * with both, and its action must succeed or nothing is charged; an active upgrade's modifiers and
 * requirements apply.
 */
using System;
using System.Collections.Generic;
using Game.Services.Settings;
using Game.Session;
using Game.Session.Sim;
using Game.Systems.Requirements;
using Game.Systems.Values;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so the constructor's swap of the global settings
    /// and Game.ctx happens per test, and Dispose puts them back afterwards.
    /// </summary>
    public class ConsultantManagerTests : IDisposable
    {
        /// <summary>
        /// These hold the settings and context in place before the test; Dispose restores them so
        /// later tests see the originals.
        /// </summary>
        readonly CurrenciesSettings _savedCurrencies;
        readonly EconomySettings _savedEconomy;
        readonly SessionContext _savedCtx = Game.ctx;
        readonly SimManager _sim = new SimManager();
        /// <summary>
        /// Each upgrade's cash cost is negative: cheap's -1000 is why cash drops from 10000 to 9000
        /// once it is activated.
        /// </summary>
        readonly ConsultantUpgradeDefinition _cheap = Upgrade("cheap", -1000, null);
        readonly ConsultantUpgradeDefinition _dear = Upgrade("dear", -50000, null);
        /// <summary>
        /// The action name matches nothing, so activating this upgrade fails even when it can be
        /// paid for. The test uses it to show that a failed action charges neither cash nor favors.
        /// </summary>
        readonly ConsultantUpgradeDefinition _broken = Upgrade("broken", -1000, "no-such-action");

        static GameStateModifierConfig Value(float v) { return new GameStateModifierConfig { value = v }; }

        static ConsultantUpgradeDefinition Upgrade(string id, float cash, string action) {
            return new ConsultantUpgradeDefinition { id = id, cashcost = Value(cash), action = action };
        }

        public ConsultantManagerTests() {
            TestGame.Start();
            var settings = Game.serv.globals.settings;
            _savedCurrencies = settings.currencies;
            _savedEconomy = settings.economy;
            // The first upgrade costs 10 favors and the next costs 15 (10 × 1.5). The cost
            // assertions in both tests come from these two values.
            settings.currencies = new CurrenciesSettings { favors = new FavorsSettings { firstcost = Value(10), costmultiplier = Value(1.5f) } };
            settings.economy = new EconomySettings();
            settings.economy.consultants.Add(new ConsultantDefinition { id = "c", upgrades = { _cheap, _dear, _broken } });
            // The 10000 starting cash is the figure checked before any upgrade is bought.
            var ctx = new SessionContext { scenario = new ScenarioConfig { startup = new StartupSettings { startingMoney = 10000 } } };
            (ctx.clock = new GameClock()).Initialize(ctx);
            Game.ctx = ctx;
            ctx.sim = _sim;
            _sim.biz = new BusinessManager { BeforeDailyRevUpdate = new MideTra.Util.Listeners() };
            (_sim.player = new Player()).Initialize(_sim);
            (_sim.consultants = new ConsultantManager()).Initialize(_sim);
        }

        public void Dispose() {
            Game.serv.globals.settings.currencies = _savedCurrencies;
            Game.serv.globals.settings.economy = _savedEconomy;
            Game.ctx = _savedCtx;
        }

        [Fact]
        public void UpgradesCostRisingFavorsAndTheirCashAndRefuseWhatCannotBePaidOrDone() {
            var cons = _sim.consultants;
            var player = _sim.player;
            Assert.Equal(10, cons.GetNextUpgradeCost());
            // The player has no favors yet, so even the cheap upgrade is refused although its 1000
            // cash is affordable.
            Assert.False(cons.PayAndActivateUpgrade(_cheap));

            player.IncrementTokens(TokenType.Favors, 30);
            // There are 30 favors now, but dear needs 50000 cash against 10000 held.
            Assert.False(cons.PayAndActivateUpgrade(_dear));
            Assert.False(cons.PayAndActivateUpgrade(_broken));
            // Neither refusal charged anything: cash and favors are unchanged.
            Assert.Equal(10000, (int)player.cash);
            Assert.Equal(30, player.GetTokens(TokenType.Favors));

            // This pays 10 favors (30 to 20) and 1000 cash.
            Assert.True(cons.PayAndActivateUpgrade(_cheap));
            Assert.True(cons.IsUpgradeActive("cheap"));
            Assert.Equal(9000, (int)player.cash);
            Assert.Equal(20, player.GetTokens(TokenType.Favors));
            // 10 then 15, then 22.5 rounded up to 25.
            Assert.Equal(15, cons.GetNextUpgradeCost());
            // The added cash covers dear's 50000. Dear then costs the second price of 15 favors,
            // leaving 20 - 15 = 5.
            player.DoAdd(100000, Reason.OtherOneTimeRevenue);
            Assert.True(cons.PayAndActivateUpgrade(_dear));
            Assert.Equal(5, player.GetTokens(TokenType.Favors));
            Assert.Equal(25, cons.GetNextUpgradeCost());

            // A separate manager loaded from the save restores both the price step and the set of
            // active upgrades.
            var loaded = new ConsultantManager();
            loaded.Initialize(_sim);
            loaded.Load(cons.Save());
            Assert.Equal(25, loaded.GetNextUpgradeCost());
            Assert.True(loaded.IsUpgradeActive("dear"));
        }

        [Fact]
        public void AnActiveUpgradeAppliesItsModifiersAndMeetsItsRequirements() {
            // While cheap is inactive the rent is its base 100. Once cheap is active the modifier
            // makes it 100 × 2 + 5 = 205.
            var rent = new GameStateModifierConfig { value = 100, mods = new List<IGameStateModifier> { new ConsultantUpgradeModifier { id = "cheap", multiplier = 2, delta = 5 } } };
            var needs = new ConsultantUpgradeRequirement { id = "cheap" };
            // _dear is a per-instance field, so this requirement does not carry over into the
            // other test.
            _dear.reqs.Add(needs);
            _sim.player.IncrementTokens(TokenType.Favors, 100);
            _sim.player.DoAdd(100000, Reason.OtherOneTimeRevenue);
            Assert.Equal(100f, rent.Evaluate());
            // Favors and cash are both ample, so only the unmet requirement blocks dear.
            Assert.False(_sim.consultants.CanUpgradeBeActivated(_dear));

            _sim.consultants.PayAndActivateUpgrade(_cheap);
            Assert.Equal(205f, rent.Evaluate());
            // With cheap active, the requirement holds even when given a null argument.
            Assert.True(needs.IsSatisfied(null));
            Assert.True(_sim.consultants.CanUpgradeBeActivated(_dear));
        }
    }
}
