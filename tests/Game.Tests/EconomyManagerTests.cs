/*
 * Loans and rent multipliers: accepting pays out, at most maxactiveloans run at once, each day's
 * payments end a loan when its days run out, full repayment needs the cash; rent multipliers apply
 * by unit kind and, with the loans, survive a save.
 */
using System;
using System.Collections.Generic;
using Game.Services.Settings;
using Game.Session;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Session.Sim;
using Game.Systems.Values;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Each test gets a fresh instance, which swaps in its own economy settings and Game.ctx;
    /// Dispose restores both.
    /// </summary>
    public class EconomyManagerTests : IDisposable
    {
        readonly EconomySettings _saved;
        readonly SessionContext _savedCtx = Game.ctx;
        readonly SimManager _sim = new SimManager();

        public EconomyManagerTests() {
            TestGame.Start();
            _saved = Game.serv.globals.settings.economy;
            // At most two loans may run at once, so the third loan accepted in a row is refused.
            var econ = new EconomySettings { maxactiveloans = Value(2) };
            // Big pays out 10000 and takes 6000 a day for 2 days. Small pays out 5000 and takes
            // 550 a day for 10 days. Third pays out 1000.
            econ.loans.AddRange(new[] { Loan("big", 10000, 2, -6000), Loan("small", 5000, 10, -550), Loan("third", 1000, 5, -250) });
            Game.serv.globals.settings.economy = econ;
            // Default startup settings give a cash figure the assertions treat as zero: cash is
            // exactly the sum of the loans paid out.
            var ctx = new SessionContext { scenario = new ScenarioConfig { startup = new StartupSettings() } };
            (ctx.clock = new GameClock()).Initialize(ctx);
            Game.ctx = ctx;
            ctx.sim = _sim;
            _sim.biz = new BusinessManager { BeforeDailyRevUpdate = new MideTra.Util.Listeners() };
            (_sim.player = new Player()).Initialize(_sim);
            (_sim.economy = new EconomyManager()).Initialize(_sim);
        }

        public void Dispose() {
            Game.serv.globals.settings.economy = _saved;
            Game.ctx = _savedCtx;
        }

        static GameStateModifierConfig Value(float v) { return new GameStateModifierConfig { value = v }; }

        static LoanDefinition Loan(string id, float amount, float days, float payment) {
            return new LoanDefinition { locname = id, loanamt = Value(amount), days = Value(days), paymentamt = Value(payment) };
        }

        [Fact]
        public void AcceptPaysOutUpToTheCapAndDailyPaymentsEndALoan() {
            var economy = _sim.economy;
            var changed = new List<string>();
            economy.OnLoanChange.Add(changed.Add);

            // Only the first big and small pay out, for 15000. The second big is refused while big
            // is already active, and third is refused at the cap.
            foreach (var id in new[] { "big", "big", "small", "third" }) economy.AcceptLoan(id);
            Assert.Equal(15000, (int)_sim.player.cash);
            Assert.True(economy.IsAtLoanCap());
            Assert.Null(economy.FindActiveLoan("third"));

            // Each day's payments total -6000 - 550 = -6550.
            Assert.Equal(-6550, (int)economy.PerformAllLoanPayments());
            Assert.Equal(-6550, (int)economy.PerformAllLoanPayments());
            // After two days big's term is used up and it is removed. Small went from 10 days to
            // 8.
            Assert.Null(economy.FindActiveLoan("big"));
            Assert.Equal(8, economy.FindActiveLoan("small").daysleft);
            // Change events fired for accepting big and small and for big ending; the refused
            // accepts raised none.
            Assert.Equal(new[] { "big", "small", "big" }, changed);
            // Big's ending freed a slot, so third is now accepted.
            economy.AcceptLoan("third");
            Assert.NotNull(economy.FindActiveLoan("third"));
        }

        [Fact]
        public void FullRepaymentNeedsTheWholeAmountOwed() {
            var economy = _sim.economy;
            economy.AcceptLoan("small");
            // Cash is 5000, less than the 5500 owed (10 days × 550), so the loan stays and nothing
            // is charged.
            economy.FullyRepayLoan("small");
            Assert.NotNull(economy.FindActiveLoan("small"));
            Assert.Equal(5000, (int)_sim.player.cash);

            _sim.player.DoAdd(1000, Reason.OtherOneTimeRevenue);
            // With 6000 in hand the repayment takes 5500, leaving 500.
            economy.FullyRepayLoan("small");
            Assert.Null(economy.FindActiveLoan("small"));
            Assert.Equal(500, (int)_sim.player.cash);
        }

        [Fact]
        public void RentMultipliersApplyByUnitKindAndKeepWithLoansThroughASave() {
            var economy = _sim.economy;
            // Only offices get a multiplier, so residences fall back to 1.
            economy.GetRentMultipliersUnsafe().Set(RentMultipliers.Type.Offices, 1.5f);
            economy.AcceptLoan("small");
            var office = new Entity { config = new EntityTemplate { office = new OfficeConfig() } };
            var home = new Entity { config = new EntityTemplate { residence = new ResidenceConfig() } };
            Assert.Equal(1.5f, economy.FindRentMultiplierForEntity(office));
            Assert.Equal(1f, economy.FindRentMultiplierForEntity(home));

            var loaded = new EconomyManager();
            loaded.Initialize(_sim);
            loaded.Load(economy.Save());
            Assert.Equal(1.5f, loaded.FindRentMultiplierForEntity(office));
            // No payments were made, so the loaded loan still has all 10 days left.
            Assert.Equal(10, loaded.FindActiveLoan("small").daysleft);
        }
    }
}
