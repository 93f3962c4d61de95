/*
 * Keeps a rolling set of daily money ledgers. Each change is appended to today's ledger as a
 * LedgerEntry and added to its running balance. The ledger's Sum methods total entries filtered by
 * sign, by reason, or by the revenue and recurring classifications. BudgetHistory holds the
 * ledgers newest first, and each new day recycles the oldest ledger, starting it at the previous
 * day's closing balance.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Util;

namespace Game.Session.Sim {
	public struct LedgerEntry {
		public Reason r; // we have to use one-character names to match the save file
		public int amt;
		public int id;

		public Reason reason { get { return r; } }
		public int amount { get { return amt; } }
		public int targetid { get { return id; } }
	}

	public class DailyLedger {
		public Money start = new Money(0);
		public Money current = new Money(0);
		public List<LedgerEntry> entries = new List<LedgerEntry>(1024);

		/// <summary>
		/// Only these two reasons count as revenue; every other reason is treated as an expense by
		/// SumRevs and SumExps, whatever the sign of the amount.
		/// </summary>
		public static bool IsRevenue(Reason r) {
			return r == Reason.RentIncome || r == Reason.OtherOneTimeRevenue;
		}

		public static bool IsRecurringReason(Reason r) {
			return r == Reason.RentIncome || r == Reason.OtherOpx || r == Reason.Utilities || r == Reason.LoanPayments;
		}

		public void RecordChange(int amount, Reason reason, int eid) {
			entries.Add(new LedgerEntry {
				amt = amount,
				r = reason,
				id = eid
			});
			// start stays fixed between resets, so current minus start always equals SumEntries.
			current += amount;
		}

		public void Reset(Money start) {
			this.start = this.current = start;
			entries.Clear();
		}

		private Money Sum(IEnumerable<LedgerEntry> entries) {
			Money sum = 0;
			foreach (var item in entries) {
				sum += item.amt;
			}
			return sum;
		}
		
		public Money SumEntries() {
			return Sum(this.entries);
		}

		public Money SumRecurring() {
			return Sum(entries.Where(item => IsRecurringReason(item.r)));
		}

		public Money SumOneTime() {
			return Sum(entries.Where(item => !IsRecurringReason(item.r)));
		}

		public Money SumByReason(Reason reason) {
			return Sum(entries.Where(item => item.r == reason));
		}

		public Money SumNegative() {
			return Sum(entries.Where(item => item.amt < 0));
		}
		
		public Money SumPositive() {
			return Sum(entries.Where(item => item.amt > 0));
		}

		public Money SumRevs() {
			return Sum(entries.Where(item => IsRevenue(item.r)));
		}
		
		public Money SumExps() {
			return Sum(entries.Where(item => !IsRevenue(item.r)));
		}

		/// <summary>
		/// RentIncome is the only reason that is both recurring and revenue, so this totals just
		/// the rent entries.
		/// </summary>
		public Money SumRecurRevs() {
			return Sum(entries.Where(item => IsRecurringReason(item.r) && IsRevenue(item.r)));
		}

		public Money SumRecurExps() {
			return Sum(entries.Where(item => IsRecurringReason(item.r) && !IsRevenue(item.r)));
		}

		public Money SumOtherRevs() {
			return Sum(entries.Where(item => !IsRecurringReason(item.r) && IsRevenue(item.r)));
		}

		public Money SumOtherExps() {
			return Sum(entries.Where(item => !IsRecurringReason(item.r) && !IsRevenue(item.r)));
		}

		/// <summary>
		/// Example: entries of +300 and -500 give sumpos 300 and sumneg -500, so 500 is returned.
		/// </summary>
		public Money GetLargerSumAbsolute() {
			Money sumpos = SumPositive();
			Money sumneg = SumNegative();
			return (-sumneg > sumpos) ? -sumneg : sumpos;
		}
	}

	public class BudgetHistory {
		public readonly int HistorySize = 10;
		public List<DailyLedger> dailies = new List<DailyLedger>();

		/// <summary>
		/// Ledgers are ordered newest first, so today is index 0 and yesterday is index 1.
		/// </summary>
		public DailyLedger today { get { return dailies[0]; } }

		public DailyLedger yesterday { get { return dailies[1]; } }

		public BudgetHistory() {
			ListUtil.Add(dailies, () => new DailyLedger(), HistorySize);
		}

		public void ResetAllHistory(Money amount) {
			for (int i = 0; i < dailies.Count; i++) {
				dailies[i].Reset(amount);
			}
		}

		public void SwitchToNextDay() {
			// flip last to first
			var newday = ListUtil.RemoveLastOrNull(dailies);
			// Reset must read today.current before the insert, while index 0 is still the previous
			// day; the list length never changes.
			newday.Reset(today.current);
			dailies.Insert(0, newday);
		}

		public void RecordChange(Money amount, Reason reason, int eid) {
			today.RecordChange(amount, reason, eid);
		}
	}
}
