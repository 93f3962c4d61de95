/*
 * The city economy, loans and rent multipliers. The economy value (-1 to 1) drifts each hour
 * toward a goal that is drawn again every econCheckDelayDays, by at most econMaxChangePerDay a
 * day. Loans pay out when accepted, are charged daily until their days run out, and can be repaid
 * at once; at most maxactiveloans run together.
 */
using System.Collections;
using System.Collections.Generic;
using Game.Services;
using Game.Services.Settings;
using MideTra.Math;
using Game.Session.Entities;
using Game.UI.Session.Economy;
using MideTra.Util;

namespace Game.Session.Sim
{
    /// <summary>
    /// Keeps every saved economy value in one EconomyState that the sim manager drives. Initialize
    /// must run first, since it sets _manager and OnLoanChange and seeds the economy from the
    /// scenario. DoHourlyUpdate then redraws the goal when due and moves the value, and
    /// PerformAllLoanPayments ages the loans by a day. Accepting or repaying a loan moves money
    /// through the player and notifies OnLoanChange with that loan's id. Save and Load write and
    /// replace the whole state under "data".
    /// </summary>
    public class EconomyManager : ISaveLoadProvider, SubManager<SimManager>
    {
        /// <summary>
        /// Ordered from worst to best, so a band from 0 to 4 indexes it directly.
        /// </summary>
        private static readonly string[] ECON_NAMES = { "econ.name.verybad", "econ.name.bad", "econ.name.neutral", "econ.name.good", "econ.name.verygood" };

        private SimManager _manager;
        /// <summary>
        /// Load swaps in a new object, so any reference taken from it earlier, such as the
        /// multipliers, then points at the old state.
        /// </summary>
        private EconomyState _state = new EconomyState();

        /// <summary>Called with the loan id when a loan is taken, repaid or paid off.</summary>
        public Listeners<string> OnLoanChange;

        public void Initialize(SimManager manager)
        {
            _manager = manager;
            OnLoanChange = new Listeners<string>();
            InitializeEconomy(Game.ctx.scenario.startup.startingEconomy);
        }

        public void Release()
        {
            OnLoanChange.Clear();
            _manager = null;
        }

        /// <summary>
        /// Read on every use, so changed global settings apply at the next call.
        /// </summary>
        private EconomySettings settings { get { return Game.serv.globals.settings.economy; } }

        //
        // City economy
        //

        public float economyState { get { return _state.econ.econstate.current; } }

        public void InitializeEconomy(float value)
        {
            // Setting goal and current together makes the value start there with no drift.
            _state.econ.econstate.SetGoalAndCurrent(value);
            // The current day and the delay are both cut to whole days; e.g. on day 3.7 with a
            // delay of 5, the next redraw comes on day 8.
            _state.econ.nextcheckts = (int)Game.ctx.clock.elapsedCalDays + (int)settings.econCheckDelayDays.Evaluate();
        }

        public void DebugSetEconomyTarget(float goal)
        {
            _state.econ.econstate.SetGoal(goal);
        }

        public void DoHourlyUpdate()
        {
            var econ = _state.econ;
            int today = (int)Game.ctx.clock.elapsedCalDays;
            // Compared in whole days, so the redraw happens on the first hourly update of that day
            // or later.
            if (today >= econ.nextcheckts)
            {
                // The new goal is drawn between the value's own bounds from the player's "economy"
                // random stream.
                econ.econstate.SetGoal(_manager.player.GetRng("economy").Generate(econ.econstate.min, econ.econstate.max));
                econ.nextcheckts = today + (int)settings.econCheckDelayDays.Evaluate();
            }
            // The daily limit is split over the 24 hourly updates; e.g. 0.24 a day allows 0.01 an
            // update.
            econ.econstate.maxvelocity = settings.econMaxChangePerDay.Evaluate() / 24f;
            econ.econstate.Update();
        }

        /// <summary>Five bands from -1 to 1, e.g. 0 is neutral.</summary>
        public string GetEconStateName()
        {
            // Maps -1 to 1 onto 0 to 4; e.g. 0.3 gives 1.3 times 2, which is 2.6 and rounds to 3,
            // "good". The clamp keeps values outside the range on the end bands.
            int band = (int)System.Math.Round((economyState + 1f) * 2f);
            return Loc.Get(ECON_NAMES[System.Math.Max(0, System.Math.Min(band, ECON_NAMES.Length - 1))]);
        }

        //
        // Rent
        //

        public RentMultipliers GetRentMultipliersUnsafe()
        {
            // The live object, not a copy: changes go straight into the saved state.
            return _state.multipliers;
        }

        public float FindRentMultiplierForEntity(Entity e)
        {
            return _state.multipliers.Get(RentMultipliers.FindTypeForEntity(e));
        }

        //
        // Loans
        //

        public List<LoanDefinition> GetLoanDefinitions()
        {
            return settings.loans;
        }

        public ActiveLoan FindActiveLoan(string id)
        {
            return _state.loans.Find(loan => loan.id == id);
        }

        public bool IsLoanActive(LoanDefinition def)
        {
            return FindActiveLoan(def.id) != null;
        }

        public int GetLoanCap()
        {
            return (int)settings.maxactiveloans.Evaluate();
        }

        public bool IsAtLoanCap()
        {
            return _state.loans.Count >= GetLoanCap();
        }

        public bool IsLoanAvailable(LoanDefinition def)
        {
            // The same loan cannot run twice at once.
            return !IsLoanActive(def) && !IsAtLoanCap() && def.IsRunnable();
        }

        public void AcceptLoan(string id)
        {
            LoanDefinition def = settings.loans.Find(d => d.id == id);
            // Unknown ids and unavailable loans only log a warning; nothing is paid out.
            if (def == null || !IsLoanAvailable(def))
            {
                Logger.Warning("Loan not available: " + id);
                return;
            }
            _state.loans.Add(new ActiveLoan(def));
            // The loan amount is credited once, as revenue, when it is taken.
            _manager.player.DoAdd(new Money(def.loanamt.Evaluate()), Reason.OtherOneTimeRevenue);
            OnLoanChange.Invoke(id);
        }

        public void FullyRepayLoan(string id)
        {
            ActiveLoan loan = FindActiveLoan(id);
            if (loan == null || !loan.CanBeFullyRepaid())
            {
                return;
            }
            _manager.player.DoAdd(loan.TotalAmountOwed(), Reason.OtherOneTimeExpense);
            _state.loans.Remove(loan);
            OnLoanChange.Invoke(id);
            Game.serv.achievements.OnAfterSomeLoanRepaid();
        }

        /// <summary>
        /// Charges one day of every loan and drops the ones that are paid off. Returns the total,
        /// negative for payments.
        /// </summary>
        public Money PerformAllLoanPayments()
        {
            Money total = 0;
            // Runs backwards so that RemoveAt does not skip the loan after a removed one.
            for (int i = _state.loans.Count - 1; i >= 0; i--)
            {
                ActiveLoan loan = _state.loans[i];
                // Only sums the payments; no money moves here. A loan is still charged on its last
                // day; e.g. with 1 day left it pays, drops to 0 and is removed.
                total += loan.paymentamt;
                loan.daysleft--;
                if (loan.daysleft <= 0)
                {
                    _state.loans.RemoveAt(i);
                    OnLoanChange.Invoke(loan.id);
                    Game.serv.achievements.OnAfterSomeLoanRepaid();
                }
            }
            return total;
        }

        public void ShowLoansPopup()
        {
            // Keeps a second loans popup from stacking on one already on top.
            if (!(Game.serv.dialogs.TopPopupUnsafe is LoansPopup))
            {
                Game.serv.dialogs.AddPopup(new LoansPopup());
            }
        }

        public Hashtable Save()
        {
            Hashtable table = new Hashtable();
            table.Add("data", Game.serv.serializer.Serialize(_state, false));
            return table;
        }

        public void Load(Hashtable data)
        {
            SaveLoadUtils.DeserializeSingleKey<EconomyState>(data, "data", (result) => { _state = result; });
        }
    }
}
